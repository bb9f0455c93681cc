using UnityEngine;

namespace QuateVia.ingame.wordtrainer
{
	/// <summary>
	/// Tells its handlers when the screen aspect ratio changes, passing the object it sits on and the old and new aspect ratio.
	/// </summary>
	public class GameObjectResolutionChangeListener : MonoBehaviour
	{
		public event GameObjectResolutionChangeHandler EventHandler;

		private float aspect;

		void Awake()
		{
			aspect = CurrentAspect();
		}

		/// <summary>
		/// Handlers are called at most once per frame, only when the ratio differs exactly from the
		/// last one seen.
		/// </summary>
		void Update()
		{
			float newAspect = CurrentAspect();
			if (newAspect != aspect)
			{
				float oldAspect = aspect;
				aspect = newAspect;
				if (EventHandler != null)
				{
					EventHandler(gameObject, oldAspect, newAspect);
				}
			}
		}

		private static float CurrentAspect()
		{
			return (float)Screen.width / Screen.height;
		}
	}
}
