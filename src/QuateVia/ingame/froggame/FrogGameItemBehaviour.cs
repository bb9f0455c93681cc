using System.Collections;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ingame.wordtrainer;
using Prime31.GoKitLite;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.ingame.froggame
{
	/// <summary>
	/// Item behaviour that animates flowers for the frog game. Frog game flowers (leafs centers) are clickable and each
	/// carries a bee that the frog eats when the flower is picked.
	/// </summary>
	public class FrogGameItemBehaviour : BaseItemBehaviour
	{
		[Header("FrogGameItemBehaviour")]
		/// <summary>
		/// Color to set the correct center to on win.
		/// </summary>
		public Color correctCenterColor = Color.green;
		public Color wrongLeafColor = Color.red;
		public Color wrongCenterColor = Color.red;

		public delegate void FlowerClickEvent(bool correct);

		public event FlowerClickEvent Answered;
		
		internal override void ItemClicked(BaseEvent e)
		{
			FrogGame baseModule = (FrogGame) this.baseModule;
			GameObject gameItem = e.sender;
			baseModule.frogFrame = FrogGame.FrogFrames.EAT;
			gameItem.GetComponent<Collider2D>().enabled = false;
			gameItem.GetComponent<ScriptFlower>().StopBeeMovement();
			Transform childItem = gameItem.transform.FindChild("Bee");
			baseModule.beesBeingEaten.Add(childItem);
			base.ItemClicked(e);
		}
		
		void Start() {
			this.scheduleEvents = false;
		}
		

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			base.CorrectItemClicked(gameItem);
			if (Answered != null)
			{
				Answered(true);
			}

			this.baseModule.trialItemFactory.SetTrialItemParent(gameItem.transform, false, true);
				
			StartCoroutine(((FrogGame)baseModule).CorrectFlowerAnimRoutine(gameItem));
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			base.WrongItemClicked(gameItem);
			if (Answered != null)
			{
				Answered(false);
			}

			this.baseModule.trialItemFactory.SetTrialItemParent(gameItem.transform, false, true);
			
			if (this.baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
			{
				if (this.baseModule.trialBehaviour.feedback.wrong != TrialWrongFeedback.DisableAnswer)
				{
					var tmp = new System.Collections.Generic.List<BaseTrialObject>(this.baseModule.trialItemFactory.activeTrialObjects);
					foreach (BaseTrialObject item in tmp)
					{
						if (!item.Item.isTarget)
						{
							this.baseModule.trialItemFactory.SetTrialItemParent(item.transform, false, true);
						}
					}	
				}
				
				StartCoroutine(HandleWrongAnswerAnimationRoutine(gameItem));
			}
			else
			{
				StartCoroutine(((FrogGame)baseModule).CorrectFlowerAnimRoutine(gameItem));
			}
		}

		private IEnumerator HandleWrongAnswerAnimationRoutine(GameObject gameItem)
		{
			yield return StartCoroutine(((FrogGame)baseModule).WrongFlowerAnimRoutine(gameItem));
			
			if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.DisableAnswer)
			{
				if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
				{
					baseModule.PlayTrialInstruction();
				}
				baseModule.trialBehaviour.SetTrialItemsClickable(true);
			}
		}
		
		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
		{
			this.baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
			base.DisableTrialItem(itemObject, fadeTime, delay);
		}

		protected internal override void MakePlayerClickCorrect() {
			bool canAnswer = false;
			if(this.baseModule.trialItemFactory != null && this.baseModule.trialItemFactory.activeTrialObjects.Count > 0)
			{
				for (int i = this.baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; --i) {
					var activeTrialObject = this.baseModule.trialItemFactory.activeTrialObjects[i];
					if (activeTrialObject.gameObject.activeSelf && activeTrialObject.Item != null) {
						if (activeTrialObject.Item.isTarget) {
							canAnswer = true;
						} else if (CanAutoDisableDistractor(activeTrialObject)) {
							DisableTrialItem(activeTrialObject, 0.6f, 0f);
						}
					}
				}

				if (canAnswer) {
					// highlight correct answer
					ScheduleForceCorrectAfterWrong();
				} else {
					#if !NO_UNITY
					Debug.LogError("No correct answers left!");
					#endif
					baseModule.trialBehaviour.EndTrial();
				}
			}
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			if (trialObject != null && trialObject.Item != null)
			{
				Transform center = trialObject.transform.FindChild("Center");
				if (trialObject.Item.isTarget)
				{
					GoKitLite.instance.colorTo(center, 0.5f, this.correctCenterColor, "_Color").setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				}
				else
				{
					GoKitLite.instance.colorTo(trialObject.transform, 0.5f, wrongLeafColor, "_Color");
					GoKitLite.instance.colorTo(center, 0.5f, wrongCenterColor, "_Color").setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				}
			}
		}
	}
}
