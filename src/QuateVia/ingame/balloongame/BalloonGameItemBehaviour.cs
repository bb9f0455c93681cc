/*
 * Adapts the shared item handling to balloons. Every click, right or wrong, first plays the
 * balloon click cinematic and then the base handling. An item being disabled is first reparented
 * through the factory. Start installs the callback that ends the level animation after
 * wrong-answer animations and, for DisableAnswer or ForceCorrect feedback, continues with
 * AfterWrongAnswersFaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
	public class BalloonGameItemBehaviour : BaseItemBehaviour {

		void Start() {
			scheduleEvents = false;
			((BalloonGame)baseModule).afterWrongAnwerAnimations = delegate { 
				baseModule.levelAnimPlaying = false;
				if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer || 
					baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect) {
						
					AfterWrongAnswersFaded();
				}
			};
		}

		protected internal override void CorrectItemClicked(GameObject gameItem) {
			BalloonGame module = (BalloonGame)baseModule;
			module.ClickCinematic(gameItem, true);

			base.CorrectItemClicked(gameItem);
		}

		protected internal override void WrongItemClicked(GameObject gameItem) {
			BalloonGame module = (BalloonGame)baseModule;
			// The flag is true only when the trial gives no wrong-answer feedback.
			module.ClickCinematic(gameItem, !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);

			base.WrongItemClicked(gameItem);
		}

		private void HandleDisablingTargetsAfterShowCorrect() {
			// Remove all leftover balloons from parent
			var leftOverBalloons = new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects);
			foreach (var balloon in leftOverBalloons) {
				baseModule.trialItemFactory.SetTrialItemParent(balloon.transform);
			}
			baseModule.levelAnimPlaying = false;
		}

		/// <summary>
		/// Targets are tinted green, while selected non-targets are reset rather than marked.
		/// </summary>
		protected override void MarkSelectedItem(BaseTrialObject itemObject) {
			if (itemObject != null && itemObject.Item != null) {
				if (itemObject.Item.isTarget) {
					((BalloonTrialObject)itemObject).Balloon.hilighter.SetSpriteColors(Color.green);
				} else {
					baseModule.trialItemFactory.ResetItemObject(itemObject);
				}
			}
		}

		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay) {
			baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform);
			base.DisableTrialItem(itemObject, fadeTime, delay);
		}
	}
}
