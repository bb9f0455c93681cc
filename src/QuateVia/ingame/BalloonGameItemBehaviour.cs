/*
 * Balloon-game item handling layered on BaseItemBehaviour. Start turns off base event scheduling
 * and installs the game's after-wrong-answer callback, which clears levelAnimPlaying. For
 * DisableAnswer or ForceCorrect feedback, that callback also continues with
 * AfterWrongAnswersFaded. Each click first plays BalloonGame.ClickCinematic and then runs the base
 * handling. Marked target items stay green while other items are reset. Before disabling, an item
 * is moved out of its balloon parent.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.ingame;

namespace QuateVia.ingame {
	public class BalloonGameItemBehaviour : BaseItemBehaviour {

		new void Start() {
			base.scheduleEvents = false;
			
			var mod = baseModule as BalloonGame;
			mod.afterWrongAnwerAnimations = () => {
				baseModule.levelAnimPlaying = false;
				
				if(baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer || baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.ForceCorrect) {
					this.AfterWrongAnswersFaded();
				}
			};
		}

		internal protected override void CorrectItemClicked(GameObject gameItem)
		{
			var mod = baseModule as BalloonGame;
			mod.ClickCinematic(gameItem, true);
			base.CorrectItemClicked(gameItem);
		}
		
		internal protected override void WrongItemClicked(GameObject gameItem)
		{
			var mod = baseModule as BalloonGame;
			// The second argument is true only when no wrong-trial feedback is configured.
			mod.ClickCinematic(gameItem, !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
			base.WrongItemClicked(gameItem);
		}
		
		private void HandleDisablingTargetsAfterShowCorrect() {
			var trialItems = new List<BaseTrialObject>(baseModule.trialItemFactory.activeTrialObjects);
			
			foreach(var item in trialItems) {
				baseModule.trialItemFactory.SetTrialItemParent(item.transform, false, true);
			}
			
			baseModule.levelAnimPlaying = false;
		}
		
		/// <summary>
		/// Null objects and objects without an item are ignored.
		/// </summary>
		protected override void MarkSelectedItem(BaseTrialObject itemObject) {
			if(itemObject != null && itemObject.Item != null) {
				// shows green to all clicked items
				// target items stay green
				
				if(itemObject.Item.isTarget) {
					itemObject.GetComponent<SpriteColorHighlighter>().SetSpriteColors(Color.green);
				}else {
					baseModule.trialItemFactory.ResetItemObject(itemObject);
				}
			}
		}
		
		internal protected override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
		{
			// reset parent before disabling object here,
			// so that we can continue animating the answer button
			// outside the balloon container.
			// Nulling the parent messes up the
			// BaseTrialObject.itemHolder cache.
			baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			base.DisableTrialItem(itemObject, fadeTime, delay);
		}
	}
}
