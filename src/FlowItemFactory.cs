using System.Collections.Generic;
using UnityEngine;
using TMPro;
using QuateVia.ingame;
using QuateVia.rendering;
using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.ingame.flowgame;

/// <summary>
/// Builds a flow trial: items on a jittered ellipse around the camera, all sharing one flow item
/// type.
/// </summary>
public class FlowItemFactory : PositioningItemFactory {
	[Header("FlowItemFactory")]
	public FlowGame module;

	public Color textColor;

	readonly MersenneTwister rand = new MersenneTwister();

	public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0, CollisionType collision = CollisionType.CIRCLE) {
		if (item == null) {
			return null;
		}

		// If item factory isn't initialized do it now.
		if (itemPrefab == null) {
			itemPrefab = Resources.Load<TrialObject>("ItemObject");
		}

		BaseTrialObject trialObject = null;

		// Try to get unused instance from object pool
		for (int i = 0; i < trialItemPool.Count; i++) {
			// Deactivated pooled objects are reused before any new instance is made.
			if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
				trialObject = trialItemPool[i];
				ResetItemObject(trialObject);
				break;
			}
		}

		// If object pool doesn't have any unused instances add new one
		if (trialObject == null) {
			trialObject = Object.Instantiate(itemPrefab) as TrialObject;
			trialItemPool.Add(trialObject);
		}
		// Marked active here so a later call in the same trial can't take this pooled object
		// again.
		trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
		SetTrialItemParent(trialObject.transform, true);

		trialObject.name = "ItemObject " + item.name;
		trialObject.Item = item;

		// Get text mesh and assign it's text. Should match graphic's asset property `itemText` in Object/ItemObject.prefab and it's children.
		if (showText && text != null && text.Length > 0) {
			var tm = trialObject.GetComponentInChildren<TextMeshPro>();
			if (tm != null) {
				tm.text = text;
				// Alpha is forced to 1 so the text shows at full opacity whatever alpha the object
				// had before.
				Color c = tm.color;
				c.a = 1;
				tm.color = c;
				tm.GetComponent<MeshRenderer>().enabled = true;
			}
		}
		trialObject.tag = GameObjectType.INGAME.tag;

		return trialObject;
	}

	public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener) {
		ResetTrialItems();

		float camX = Camera.main.gameObject.GetLogicalPositionX();
		float camY = Camera.main.gameObject.GetLogicalPositionY();

		var items = new List<TrialItem>();

		// Create collection of items in display (by default) in a circle
		IList<TrialItem> targets = activeTrial.GetTargets();
		IList<TrialItem> distractors = activeTrial.GetDistractors();

		int maxItemsOnScreen = module.adaptation.levelSettings.moduleSettings.maxItemsOnScreen;
		if (distractors.Count > 0) {
			int targetDistractorCount = distractors.Count;
			// Distractors are cut so targets plus distractors fit the screen limit. Example: limit
			// 8, 3 targets, 10 distractors gives 5. If targets alone exceed the limit the count
			// goes negative and no distractors are added.
			if (targetDistractorCount + targets.Count > maxItemsOnScreen) {
				targetDistractorCount = maxItemsOnScreen - targets.Count;
				Debug.LogWarning(
					string.Format("FlowGame can only show {0} items, reducing distractor count from {1} to {2}",
						maxItemsOnScreen, distractors.Count, targetDistractorCount
					)
				);
			}
			for (int i = 0; i < targetDistractorCount; i++) {
				items.Add(distractors[i]);	
			}
			int minItems = module.adaptation.levelSettings.adaptationSettings.minItems;
			// Pads distractors up to minItems - 1, by index first and then at random. Example:
			// minItems 6, 2 distractors gives n = 3: d[0], d[1], then one random pick.
			for (int i = 0, n = Mathf.Max(0, minItems - 1 - items.Count); i < n; i++) {
				var item = distractors[i < distractors.Count ? i : RandRange.RandInt(rand, 0, distractors.Count)];
				items.Add(item);
			}
		}

		items.AddRange(targets);
		// The shuffle keeps targets from always ending up last, at the end of the circle.
		items.Shuffle();

		float refSize = 0.33f;
		float itemScale = refSize;

		int selectedFlowItemType = -1;
		var textMeshes = new List<TextMeshPro>();

		// Each step is 90–100% of an even share, so the total turn stays within one full circle
		// and items don't overlap the first. The start angle is random.
		float itemTheta = (2 * Mathf.PI) / items.Count;
		float theta = RandRange.RandFloat(0, 2 * Mathf.PI);

		var trialObjects = new List<BaseTrialObject>(items.Count);
		for (int i = 0; i < items.Count; ++i) {
			var item = items[i];

			var go = CreateItem(itemScale, item, item.RichText);
			var flowItem = go.GetComponent<FlowItem>();

			// Create a copy of item for module so that differentiation of which one item the user clicked in one level can be examined (even when some items might be duplicated amongst targets and distractors)
			go.Item = item.Clone();

			if (item.canClick) {
				go.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);
			}

			// Make sure flow items have a common selected flow item type
			if (selectedFlowItemType == -1) {
				// Chosen once, from the first item, and then applied to every item in the trial.
				selectedFlowItemType = RandRange.RandInt(0, flowItem.flowItemTypes.Length);
			}
			flowItem.selectedFlowItemIndex = selectedFlowItemType;
			flowItem.SelectedFlowItemType.RandomizeSprite();
			flowItem.UpdateSprite(false);

			// Position items in a circle on the screen
			float distR = RandRange.RandFloat(0.5f, 0.6f);
			float distR2 = RandRange.RandFloat(0.45f, 0.5f);
			float distX = Mathf.Cos(theta) * distR;
			float distY = Mathf.Sin(theta) * distR2;
			theta += RandRange.RandFloat(0.9f, 1) * itemTheta;

			go.gameObject.SetObjectLayer(ObjectLayer.WORLD);
			go.gameObject.SetLogicalPosition(camX + distX, camY + distY);

			textMeshes.Add(go.GetComponentInChildren<TextMeshPro>());
			trialObjects.Add(go.GetComponent<BaseTrialObject>());
		}
		// Runs after every item exists, so text sizes are normalized across the whole set.
		ItemTextResizer.NormalizeTextSize(textMeshes);
		module.worm.TargetLogicalPosition = new Vector3(camX, camY, module.worm.transform.position.z);

		module.worm.State = Worm.WormState.IDLE;
		module.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED;

		return trialObjects;
	}
}
