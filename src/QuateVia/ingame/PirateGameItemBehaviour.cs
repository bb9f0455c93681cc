/*
 * Passes balloon clicks to the captain's animator and to PirateGame through
 * BalloonClickedListeners. Balloons are hidden by fading their text and unparenting them rather
 * than by destroying them.
 */
using UnityEngine;

using QuateVia.game;

namespace QuateVia.ingame
{
	public class PirateGameItemBehaviour : BaseItemBehaviour
	{
		public delegate void BalloonClickedHandler(HotAirBalloon balloon, bool wasCorrect);
		public event BalloonClickedHandler BalloonClickedListeners = null;

		private PirateGame m_pirateGameModule;
		private Animator m_pirateCaptainAnimator;
		private static readonly int PIRATE_FAIL_TRIGGER_ID = Animator.StringToHash("Fail");
		private static readonly int PIRATE_SUCCEED_TRIGGER_ID = Animator.StringToHash("Succeed");


		protected override void Awake ()
		{
			base.Awake();

			m_pirateGameModule = (PirateGame) this.baseModule;
			// Requires baseModule to be a PirateGame whose captain has an Animator among its
			// children.
			m_pirateCaptainAnimator = m_pirateGameModule.pirateCaptain.GetComponentInChildren<Animator>();
		}

		internal override void ItemClicked(BaseEvent e)
		{
			base.ItemClicked(e);

			GameObject targetObject = e.sender;
			HotAirBalloon clickedBalloon = targetObject.GetComponent<HotAirBalloon>();

			// A click on a balloon with no item, such as an ejected one, goes only to the base
			// handler.
			if (clickedBalloon != null && clickedBalloon.Item != null)
			{
				bool wasCorrect = clickedBalloon.Item.isTarget;
				// The triggers are inverted on purpose: a correct pick plays the captain's "Fail"
				// trigger and a wrong pick plays "Succeed".
				m_pirateCaptainAnimator.SetTrigger(wasCorrect ? PIRATE_FAIL_TRIGGER_ID : PIRATE_SUCCEED_TRIGGER_ID);

				// Invoke listeners for the click events, if any are found
				if (BalloonClickedListeners != null) {
					this.BalloonClickedListeners(clickedBalloon, wasCorrect);
				}
			}
		}

		internal protected override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0f)
		{
			GameObject targetObject = itemObject.gameObject;

			this.SetCanClickItem(itemObject, false);
			targetObject.SetClickable(false);

			HotAirBalloon balloon = itemObject.GetComponent<HotAirBalloon>();
			// The text always fades over 0.5 seconds with no delay; the balloon itself stays in
			// the scene, unparented.
			balloon.FadeText(true, 0.5f, 0f);
			this.baseModule.trialItemFactory.SetTrialItemParent(balloon.transform, false);
		}
	}
}
