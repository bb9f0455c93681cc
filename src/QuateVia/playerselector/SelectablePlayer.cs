using UnityEngine;
using TMPro;
using QuateVia.player;
using QuateVia.avatar;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
	public class SelectablePlayer : MonoBehaviour
	{
		public RectTransform rectTrans;
		public RectTransform avatarHolder;
		public TextMeshProUGUI playerName;

		private Animator animator;
		
		public void OnClick()
		{
			playerSelector.PlayerClicked(this);
		}

		public Player PlayerData
		{
			get;
			set;
		}

		public PlayerSelector playerSelector
		{
			get;
			set;
		}

		public AvatarExpressions avatarExpressions
		{
			get;
			set;
		}

		void Awake()
		{
			rectTrans = (RectTransform) transform;
			animator = GetComponentInChildren<Animator>();
		}
		
		
		bool visible = true;
		
		internal void setVisible(bool visible)
		{
			if (this.visible != visible)
			{
				this.visible = visible;
				avatarHolder.gameObject.SetActive(visible);
				playerName.gameObject.SetActive(visible);
				
			}
		}

		private bool animEnabled = true;

		internal void EnableAnimation(bool p)
		{
			if (this.animEnabled != p)
			{
				if (animator == null)
				{
					animator = GetComponentInChildren<Animator>();
				}

				if (animator != null)
				{
					animEnabled = p;

#if UNITY_2019_1_OR_NEWER
#pragma warning disable 618
#endif
                    if (!p)
					{
						// Enforce animator update
						AnimatorCullingMode origCullingMode = animator.cullingMode;
						animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
						animator.Update(0.01f);
						animator.cullingMode = origCullingMode;
					}
				
					animator.speed = (p ? 1f : 0.1f);
					animator.enabled = p;
#if UNITY_2019_1_OR_NEWER
#pragma warning restore 618
#endif
                }
            }
		}
	}
}
