/*
 * Sets avatar happiness each frame from how close this object is to world x = 0, measured against
 * the orthographic camera's half width. It is 1 at the centre, 0 at the edge and negative beyond.
 * For example, size 5 and aspect 2 give a half width of 10, so x = 5 gives 0.5.
 */
using UnityEngine;
using QuateVia.avatar;

namespace QuateVia.playerselector
{
	public class PlayerSelectorSmiler : MonoBehaviour
	{
		public Camera cam;

		[SerializeField]
		private AvatarExpressions playerAvatarExpressions;

		public float insidePercent
		{
			get;
			private set;
		}

		void Start()
		{
			playerAvatarExpressions = gameObject.AddOrGetComponent<AvatarExpressions>();
		}

		void Update()
		{
			float absposX = Mathf.Abs(transform.position.x);
			float halfSize = cam.orthographicSize * cam.aspect;
			float delta = absposX / halfSize;
			insidePercent = 1f - delta;
			playerAvatarExpressions.Happiness = insidePercent;
		}
	}
}
