/*
 * Spawns and reuses the balloon objects for each trial. GenerateTrial selects up to
 * maxBalloonLimit items, targets first, shuffles them and passes them to InitializeBalloons.
 * InitializeBalloons spreads slots across the camera's view at cloud level and reuses a visible
 * balloon already sitting on a slot. Other slots get balloons through CreateItemBalloon, and any
 * balloon left over flees. CreateItemBalloon takes a deactivated, idle balloon from trialItemPool
 * and instantiates the prefab only when none fits, so the pool only grows.
 */
using System.Collections.Generic;
using UnityEngine;

using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;

public class PirateGameItemFactory : ItemFactory
{
	public PirateGame module;
	public Camera terrainCamera;

	public Transform cloudLevel;
	public int maxBalloonLimit = 8;

	/// <summary>
	/// Scans both the active objects and the pool. It builds a new list on every call, so callers
	/// may remove entries from it.
	/// </summary>
	public List<HotAirBalloon> VisibleBalloons {
		get {
			List<HotAirBalloon> visibleBalloons = new List<HotAirBalloon>();

			List<List<BaseTrialObject>> objectLists = new List<List<BaseTrialObject>>();
			objectLists.Add(this.activeTrialObjects);
			objectLists.Add(this.trialItemPool);

			// Loop through both the active and idling balloons and add
			// all that are visible to the return collection as well.
			foreach (List<BaseTrialObject> objs in objectLists) {
				foreach (BaseTrialObject obj in objs) {
					if (obj.ItemState != BaseTrialObject.TrialItemState.DEACTIVATED) {
						HotAirBalloon balloon = obj.GetComponent<HotAirBalloon>();
						if (!balloon.IsRising && !balloon.IsFleeing && !balloon.IsDropping) {
							visibleBalloons.Add(balloon);
						}
					}
				}
			}

			return visibleBalloons;
		}
	}

	internal List<BaseTrialObject> InitializeBalloons (int balloonCount, GameEventListener<BaseEvent> eventListener = null)
	{
		// Creates balloonCount null items, so the balloons get empty text and no item, with an
		// empty font and zero sizes.
		return InitializeBalloons(new List<TrialItem>(new TrialItem[balloonCount]), eventListener);
	}

	internal List<BaseTrialObject> InitializeBalloons (Trial activeTrial, IList<TrialItem> selectedTrialItems,
		GameEventListener<BaseEvent> eventListener)
	{
		// A fixed item size of 8 is used to measure a common text size for the selected items in
		// the trial font.
		float itemSize = 8f;
		string trialFont = activeTrial.GetTrialFont();
		float textSize = TrialItem.GetItemTextSize(selectedTrialItems, trialFont, itemSize);

		return InitializeBalloons(selectedTrialItems, eventListener, itemSize, trialFont, textSize);
	}

	internal List<BaseTrialObject> InitializeBalloons (IList<TrialItem> selectedTrialItems,
		GameEventListener<BaseEvent> eventListener = null, float itemSize = 0f, string trialFont = "", float textSize = 0f)
	{
		// Going over the limit only logs an error; the extra items are dropped by the clamp below.
		if (selectedTrialItems.Count > maxBalloonLimit) {
			Debug.LogError(string.Format("Maximum balloon count exceeded: {0} > {1}", selectedTrialItems.Count, maxBalloonLimit));
		}

		// Round up to an even number if the count is odd
		int visibleBalloons = module.adaptation.levelSettings.adaptationSettings.maxItems * module.adaptation.levelSettings.adaptationSettings.itemCountMultiplier;
		int predictedCount = Mathf.Min(this.maxBalloonLimit, visibleBalloons + (visibleBalloons & 1));

		int n = Mathf.Clamp(selectedTrialItems.Count, 0, predictedCount);

		List<HotAirBalloon> idleBalloons = this.VisibleBalloons;
		List<BaseTrialObject> initializedBalloons = new List<BaseTrialObject>();
		List<TMPro.TextMeshPro> textMeshes = new List<TMPro.TextMeshPro>();

		if (n > 0) {
			// Calculate the angle and length for the ray on which the balloons must be spawned
			float z = Vector3.Project(cloudLevel.position - terrainCamera.transform.position, terrainCamera.transform.forward).magnitude;

			float aspect = Mathf.Clamp(terrainCamera.aspect, 1f, 1.4f);
			// Each slot's angular step is the field of view in radians, scaled by the aspect
			// clamped to 1–1.4, then split into predictedCount + 1 parts. For example, 60° at
			// aspect 1.4 with 4 slots gives about 1.047 × 1.4 / 5 ≈ 0.29 rad.
			float angle = (Mathf.Deg2Rad * terrainCamera.fieldOfView) * aspect / ((float) (predictedCount + 1));

			for (int i = 0; i < n; i++) {
				TrialItem item = selectedTrialItems[i];

				// Slots alternate to either side of the view centre and widen every two: i = 0, 1,
				// 2, 3 give −0.5, +0.5, −1.5 and +1.5 steps.
				float y = ((float) (i / 2) + 0.5f) * angle * ((i % 2) == 0 ? -1f : 1f);
				Vector3 targetVec = (Vector3.RotateTowards(terrainCamera.transform.forward, terrainCamera.transform.right, y, 0f) * z);
				targetVec += terrainCamera.transform.position;
				// (i + 1) / 2 % 2 alternates the height between cloud level + 7 and + 2.5 in the
				// pattern high, low, low, high, high for i = 0 to 4.
				targetVec.y = cloudLevel.position.y + 4.5f + (((i + 1) / 2 % 2) == 0 ? 2.5f : -2f);

				// Pair a balloon (if any were idling) to be re-used again
				HotAirBalloon balloon = null;
				// An unhit, settled balloon within 0.05 units of the slot keeps its place and
				// takes the new item, so balloons that stay on the same spots are not spawned
				// again.
				for (int x = 0; x < idleBalloons.Count; x++) {
					HotAirBalloon idleBalloon = idleBalloons[x];
					if (!idleBalloon.isHit && !idleBalloon.IsFleeing && !idleBalloon.IsRising && Vector3.Distance(idleBalloon.transform.position, targetVec) < 0.05f) {
						idleBalloons.RemoveAt(x);
						idleBalloon.GetComponent<TrialObject>().ItemState = BaseTrialObject.TrialItemState.DISABLED;
						if (item != null) {
							idleBalloon.SetText(item.RichText);
						}
						else {
							idleBalloon.Text = string.Empty;
						}
						balloon = idleBalloon;
						break;
					}
				}

				// Create a new balloon if no suitable idling balloon was found
				if (balloon == null) {
					balloon = CreateItemBalloon(item, targetVec, eventListener);

					// If the new target vector was an exact match with a HotAirBalloon object, remove it from the idling balloons
					for (int x = 0; x < idleBalloons.Count; x++) {
						if (object.ReferenceEquals(balloon, idleBalloons[x])) {
							idleBalloons.RemoveAt(x);
							break;
						}
					}

					// Block clicks until the balloon has risen to the level
					float risingDelay = this.module.activeTrial == null ? RandRange.RandFloat(2f, 2.5f) : 0.2f;
					balloon.StartRisingAnimation(risingDelay);
				}
				else {
					balloon.Item = item;
				}

				initializedBalloons.Add(balloon.GetComponent<TrialObject>());
				SetTrialItemParent(balloon.transform, true);

				textMeshes.Add(balloon.tmp);
			}
		}

		// Initialize the rest of the idling balloons
		for (int i = idleBalloons.Count - 1; i >= 0; i--) {
			HotAirBalloon b = idleBalloons[i];

			if (!b.IsFleeing && !b.IsDropping) {
				HotAirBalloon.Direction dir = b.transform.position.x < 0f ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT;
				b.StartFleeingAnimation(dir, false);
			}
			idleBalloons.RemoveAt(i);

			SetTrialItemParent(b.transform, false);
		}

		// Align the text sizes across the board for all the initialized languages
		ItemTextResizer.NormalizeTextSize(textMeshes);

		return initializedBalloons;
	}

	public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
	{
		// Targets are added before distractors, so the limit drops distractors first. For example,
		// a limit of 8 with 3 targets and 7 distractors keeps all 3 targets and 5 distractors. The
		// shuffle then mixes the targets among the slots.
		ResetTrialItems();

		List<TrialItem> distractors = activeTrial.GetDistractors();
		List<TrialItem> targets = activeTrial.GetTargets(null);

		List<TrialItem> selectedTrialItems = new List<TrialItem>(maxBalloonLimit);

		List<TrialItem>[] itemLists = new List<TrialItem>[] { targets, distractors };
		foreach (List<TrialItem> itemList in itemLists) {
			bool breakLoop = false;

			foreach (TrialItem item in itemList) {
				if (selectedTrialItems.Count >= maxBalloonLimit) {
					breakLoop = true;
					Debug.LogWarning(string.Format("Unable to create all the {0} + {1} items, since the maximum count limit is {2} items", targets.Count, distractors.Count, maxBalloonLimit));
					break;
				}

				selectedTrialItems.Add(item);
			}

			// This stops the outer loop too, so no distractor is added once the limit is reached.
			if (breakLoop) {
				break;
			}
		}


		selectedTrialItems.Shuffle();

		return InitializeBalloons(activeTrial, selectedTrialItems, eventListener);
	}

	public override BaseTrialObject CreateItem(TrialItem item)
	{
		// Places the balloon at the origin, without a click listener.
		Vector3 targetPos = Vector3.zero;
		HotAirBalloon balloon = CreateItemBalloon(item, targetPos, null);
		return (balloon == null) ? null : balloon.GetComponent<TrialObject>();
	}

	public HotAirBalloon CreateItemBalloon (TrialItem item, Vector3 position, GameEventListener<BaseEvent> eventListener, bool showText = true)
	{
		HotAirBalloon balloon = null;

		// Initialize balloons
		for (int i = 0; i < this.trialItemPool.Count; i++) {
			if (this.trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
				BaseTrialObject obj = this.trialItemPool[i];
				HotAirBalloon b = obj.GetComponent<HotAirBalloon>();

				if (b.IsFleeing || b.IsDropping || b.IsRising)
					continue;

				balloon = b;

				ResetItemObject(obj);
				obj.ItemState = BaseTrialObject.TrialItemState.DISABLED;
				obj.gameObject.SetClickable(false);
				break;
			}
		}

		if (balloon == null) {
			TrialObject result = (TrialObject) Object.Instantiate(this.itemPrefab);
			balloon = result.GetComponent<HotAirBalloon>();

			// Only a newly instantiated balloon gets the click listener; a balloon taken from the
			// pool gets none here.
			if (eventListener != null) {
				result.gameObject.AddEventListener(new GameEventListener<MouseClickedEvent>(eventListener));
			}

			if (balloon != null) {
				ResetItemObject(result);
				result.ItemState = BaseTrialObject.TrialItemState.DISABLED;
				this.trialItemPool.Add(result);
			}
			else {
				Debug.LogError("Unable to use prefab " + this.itemPrefab.name + " as a HotAirBalloon");
			}
		}

		SetTrialItemParent(balloon.transform, false);
		balloon.transform.position = position;
		balloon.tag = GameObjectType.INGAME.tag;

		// Positioning and reuse assume a reset balloon, so a balloon still hit or animating
		// throws.
		if (balloon.isHit || balloon.IsFleeing || balloon.IsDropping || balloon.IsRising) {
			throw new System.Exception(string.Format("Balloon should be resetted, but for some reason it's not! Fleeing: {0}, hit: {1}, dropping: {2}, rising: {3}", balloon.IsFleeing, balloon.isHit, balloon.IsDropping, balloon.IsRising));
		}

		balloon.Item = item;
		balloon.FadeText(true, 0f, 0f);

		if (item != null) {
			balloon.SetText(item.RichText);
		}
		else {
			balloon.Text = string.Empty;
		}

		// Every balloon leaves here unclickable.
		balloon.gameObject.SetClickable(false);

		return balloon;
	}
}
