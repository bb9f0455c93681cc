/*
 * Builds a customizable avatar at runtime. Awake instantiates the model prefab under this object,
 * caches named bones and default cloth models, hides every top-level child except Root and
 * HeadModel, and runs the first gender, item and color setup. Wearable items are instantiated from
 * prefabs, parented to a bone chosen per slot and recorded in equippedItemsVisible. WearItem,
 * UnWearItem, the default-item logic, hair clipping, hat placement and coloring all read that
 * dictionary. Gloves and shoes get a second, mirrored copy on the opposite bone. Update requests
 * made while the component is disabled are stored as flags in updated and replayed by OnEnable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.player;

[SelectionBase]
public abstract class BaseAvatar : MonoBehaviour
{
    [Flags]
    protected enum UpdateType
    {
        None    = 0,
        Gender  = 1,
        Items   = 2,
        Colors  = 3,
    }

    public enum Morphs
    {
        EyesClosed,
		MouthOpen,
        Happy,
        Sad,
        Angry,
		Girl,
	}

    public delegate void AvatarChangedListener(bool updateColors);
    /// <summary>
    /// Raised with true when an item is worn and with false when it is removed, but only when the
    /// call passes saveToProfile as true.
    /// </summary>
    public delegate void ItemEquipListener(WearableItem item, bool equipped);

    public Material femaleHeadMaterial;
	public Material maleHeadMaterial;
	public Material pupilMaterial;

	public GameObject modelPrefab;
	public RuntimeAnimatorController animationController;
	public Avatar animationAvatar;

	private GameObject modelInstance;

    public GameObject ModelInstance { get { return modelInstance; } }

    /// <summary>
    /// Pending refresh flags, combined with |= while disabled and reset to None after a full
    /// refresh.
    /// </summary>
    protected UpdateType updated = UpdateType.None;

    /// <summary>
    /// Prefabs queued for WearPendingItems, which wears them in list order and then clears the
    /// list.
    /// </summary>
    public List<GameObject> itemsToWear = new List<GameObject>();
    [BitMask]
    public AvatarSlot forbiddenSlots = AvatarSlot.none;

    /// <summary>
    /// Every AvatarSlot value, cached once in Awake so slot loops need no repeated Enum.GetValues
    /// call.
    /// </summary>
    protected AvatarSlot[] avatarSlotValues;
    /// <summary>
    /// Scratch list that lets WearItem collect slots to remove while enumerating
    /// equippedItemsVisible and only then unwear them, because UnWearItem removes dictionary
    /// entries.
    /// </summary>
    private List<AvatarSlot> removeSlots;
    /// <summary>
    /// Worn item per primary slot. A multi-slot item such as a dress is stored once, under
    /// item.slot, and its other slots are known only through UsedSlots.
    /// </summary>
    protected Dictionary<AvatarSlot, WearableItem> equippedItemsVisible = new Dictionary<AvatarSlot, WearableItem>();
    /// <summary>
    /// Shared scratch list that is refilled by LoadSkinnedMeshRenderers, GetBounds and the
    /// cloth-material path in WearItem, so its contents are valid only until the next such call.
    /// </summary>
    private List<Renderer> renderers = new List<Renderer>();

    private GameObject headBone;
    private GameObject rootBone;
    private GameObject leftHandBone;
    private GameObject rightHandBone;
    private GameObject rightFootBone;
    private GameObject leftFootBone;
    private GameObject left_pupil;
    private GameObject right_pupil;
    private GameObject headModel;
    private GameObject feetModel;
    private GameObject handsModel;

    private Collider headCollider;
    private Collider hairCollider;

    private HairClipper hairClipper;

    protected IAvatarCustomization avatarCustomization;
    protected ItemEquipListener itemEquipListener;

    /// <summary>
    /// Requires avatarCustomization to be assigned before it runs, because UpdateGender and the
    /// listener subscriptions below dereference it.
    /// </summary>
    protected virtual void Awake()
    {
        avatarSlotValues = Enum.GetValues(typeof(AvatarSlot)) as AvatarSlot[];
        removeSlots = new List<AvatarSlot>();


        // create avatar model instance from prefab
        modelInstance = Instantiate(modelPrefab) as GameObject;
        modelInstance.name = "AvatarModel";
        // Uses this object's layer so that cameras and culling masks treat the model like its
        // owner; WearItem and WearMirrorItem do the same for each new item.
        modelInstance.SetLayerRecursively(gameObject.layer);

        // set prefabInstance transform
        modelInstance.transform.parent = transform;
        modelInstance.transform.localScale = new Vector3 (1, 1, 1);
		modelInstance.transform.localPosition = Vector3.zero;
		modelInstance.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, 0));

        Animator animator = modelInstance.GetComponent<Animator>();
        if(animator == null) {
            animator = modelInstance.AddComponent<Animator>();
        }
		animator.runtimeAnimatorController = animationController;
		animator.avatar = animationAvatar;
        // Root motion is turned off so animations cannot move the model away from the parent
        // transform it was placed under above.
        animator.applyRootMotion = false;
        animator.cullingMode = AnimatorCullingMode.CullCompletely;

		headBone = modelInstance.transform.FindTransformInChildren ("Head").gameObject;
        rootBone = modelInstance.transform.FindTransformInChildren ("Root").gameObject;
        headModel = modelInstance.transform.FindTransformInChildren ("HeadModel").gameObject;
        headCollider = headBone.GetComponent<Collider>();

        feetModel = modelInstance.transform.FindTransformInChildren ("Feet").gameObject;
        handsModel = modelInstance.transform.FindTransformInChildren ("Hands").gameObject;

        leftHandBone = modelInstance.transform.FindTransformInChildren ("LeftHandIndex2").gameObject;
		rightHandBone = modelInstance.transform.FindTransformInChildren ("RightHandIndex2").gameObject;
        leftFootBone = modelInstance.transform.FindTransformInChildren("LeftFoot").gameObject;
        rightFootBone = modelInstance.transform.FindTransformInChildren("RightFoot").gameObject;

		left_pupil = modelInstance.transform.FindTransformInChildren ("left_pupil").gameObject;
		right_pupil = modelInstance.transform.FindTransformInChildren ("right_pupil").gameObject;

		// The eye follower is optional. When present, it is wired to the freshly found pupils and
		// head so it tracks this instance and not the prefab.
		EyeFollower follower = gameObject.GetComponent<EyeFollower> ();
		if (follower != null) {
			follower.leftEye = left_pupil.gameObject;
			follower.rightEye = right_pupil.gameObject;
			follower.head = headBone.gameObject;
			follower.headModel = headModel;
		}

		GameObject microMaleOriginal = modelInstance.transform.FindTransformInChildren ("MicroMaleOriginal").gameObject;
		microMaleOriginal.SetActive (false);

		left_pupil.renderer.material = pupilMaterial;
		right_pupil.renderer.material = pupilMaterial;

		//disable all items
		for (int i = 0; i < modelInstance.transform.childCount; i++) {
            GameObject child = modelInstance.transform.GetChild (i).gameObject;
			if(child.name == "Root" || child.name == "HeadModel")
				continue;

			child.SetActive(false);
		}

		//destroy temporary morphTargets
		GameObject morphTargets = modelInstance.transform.FindTransformInChildren ("morphtargets").gameObject;
		Destroy (morphTargets);

        //wear items
        updated = UpdateType.Colors;
        UpdateGender(true);

        // The subscriptions are removed again in OnDestroy, so a destroyed avatar is not called
        // back.
        avatarCustomization.genderChangedListener += UpdateGender;
        avatarCustomization.colorChangedListener += UpdateColors;
    }

	protected virtual void OnEnable()
	{
        // Gender is tested first because UpdateGender can also run the item and color refresh, so
        // a single call covers every pending request.
        if ((updated & UpdateType.Gender) == UpdateType.Gender) {
            UpdateGender(true);
        } else if ((updated & UpdateType.Items) == UpdateType.Items) {
            UpdateItemsAndColors(true);
        } else if ((updated & UpdateType.Colors) == UpdateType.Colors) {
            UpdateColors(true);
        }
	}

    private void OnDestroy()
    {
        if (avatarCustomization != null)
        {
            avatarCustomization.genderChangedListener -= UpdateGender;
            avatarCustomization.colorChangedListener -= UpdateColors;
        }
    }

    /// <summary>
    /// If disabled, this only records the request. Otherwise it rebuilds all items from the
    /// profile, optionally recolors, and clears the pending flags.
    /// </summary>
    public void UpdateItemsAndColors(bool updateColors = true)
    {
        if (!enabled) {
            updated |= UpdateType.Items;
            return;
        }
        SetupItems(false);

        if (updateColors) {
            UpdateColors(true);
        }
        updated = UpdateType.None;
    }

	/// <summary>
	/// Removes every worn item, queues the profile's items that are not forbidden, wears them, and
	/// then fills empty slots with gender defaults.
	/// </summary>
	protected virtual void SetupItems(bool updateColorsImmediately = true)
	{
		ClearEquippedItems ();

        if (avatarCustomization.EquippedItems != null)
        {
			foreach (int itemId in avatarCustomization.EquippedItems)
            {
                GameObject itemPrefab = QuateVia.game.WearableItems.Instance.GetPrefab(itemId);
                if (itemPrefab != null)
                {
                    // An item is skipped when all of its slot bits are forbidden. For example,
                    // with forbiddenSlots = hat|hair, a hat item is skipped. When any slot is
                    // forbidden, a prefab without WearableItem is skipped too.
                    if (forbiddenSlots != AvatarSlot.none)
                    {
                        WearableItem item = itemPrefab.GetComponent<WearableItem>();
                        if (item == null || (forbiddenSlots & item.slot) == item.slot)
                            continue;
                    }
					// Inserting at the front reverses the profile order. For ids a, b, c the list
					// becomes c, b, a. If two items share a slot, the one worn later replaces the
					// earlier one, so the earliest id in the profile wins.
					itemsToWear.Insert(0, itemPrefab);
                }
            }
        }

        WearPendingItems(false);
        // Runs after the pending items so that defaults fill only the slots the profile left
        // empty.
        WearDefaultItems(false); // wear default if not wearing this slot

        if (updateColorsImmediately)
            UpdateColors(true);

        updated |= UpdateType.Items;
    }

    protected void WearPendingItems(bool updateColors = true)
    {
        // Each WearItem call may itself unwear other slots and wear defaults. This loop only reads
        // itemsToWear and clears it once at the end.
        for (int i = 0; i < itemsToWear.Count; i++)
        {
            GameObject itemPrefab = itemsToWear[i];
            if (itemPrefab != null)
            {
                WearItem(itemPrefab, false, updateColors);
            }
            else
            {
                Debug.LogWarning("Null entry in itemsToWear");
            }
        }
        itemsToWear.Clear();
    }

	/// <summary>
	/// Slots are first collected into a bitmask and then unworn in a separate loop, because
	/// UnWearItem removes entries from equippedItemsVisible and the dictionary cannot be changed
	/// while its keys are being enumerated.
	/// </summary>
	protected void ClearEquippedItems()
	{
        int slots = 0;
        foreach (AvatarSlot slot in equippedItemsVisible.Keys) {
            slots |= (int)slot;
        }

        for (int i = 0; i < avatarSlotValues.Length; i++)
        {
            if ((slots & (int)avatarSlotValues[i]) != 0)
            {
                UnWearItem(avatarSlotValues[i], false);
            }
        }
	}

    /// <summary>
    /// Each default is worn only if its slot is still free, so calling this repeatedly changes
    /// nothing once the slots are filled.
    /// </summary>
    public void WearDefaultItems(bool updateColors = true)
    {
        SetDefaultSlot(AvatarSlot.hands);
        SetDefaultSlot(AvatarSlot.feet);
        SetDefaultSlot(AvatarSlot.hair);
        SetDefaultSlot(AvatarSlot.shirt);
        SetDefaultSlot(AvatarSlot.pants);
        if (updateColors)
            UpdateColors(true);
    }

    /// <summary>
    /// Looks up the default item for this slot and the current gender. It is skipped if the slot is
    /// already keyed, or if any worn item's UsedSlots overlaps the slot. For example, an item whose
    /// UsedSlots includes pants blocks the default pants.
    /// </summary>
    public void SetDefaultSlot(AvatarSlot avatarSlot)
    {
        if (!equippedItemsVisible.ContainsKey(avatarSlot))
        {
            int itemId = DefaultItems.GetDefaulSlotItemID(avatarSlot, avatarCustomization.Gender);
            GameObject itemPrefab = QuateVia.game.WearableItems.Instance.GetPrefab(itemId);
            if (itemPrefab != null)
            {
                foreach (var kvp in equippedItemsVisible)
                {
                    if((kvp.Value.UsedSlots & avatarSlot) != 0)
                        return;
                }

                WearItem(itemPrefab, false, false);
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab and first removes everything it conflicts with: the same slot, the
    /// slots in hideSlots, and items whose UsedSlots overlap its own. It then parents the instance
    /// to its bone, shows any default cloth model, registers it, and refills freed slots with
    /// defaults. It throws if the prefab has no WearableItem or if a requested cloth model is
    /// missing.
    /// </summary>
    public GameObject WearItem(GameObject itemPrefab, bool saveToProfile, bool updateColors = true)
    {
        //create item,set parent
        GameObject itemInstance = Instantiate(itemPrefab) as GameObject;
        itemInstance.SetLayerRecursively(gameObject.layer);

        //get item configuration
        WearableItem item = itemInstance.GetComponent<WearableItem>();
        if (item == null)
        {
            throw new Exception("Item \"" + itemInstance.name + "\" does not contain WearableItem component!");
        }

        //unwear already worn item in slot, hide defaut clothes
        bool removedItem = UnWearItem(item.slot, saveToProfile);

        //hide models from different slot
        for (int i = 0; i < avatarSlotValues.Length; i++)
        {
            AvatarSlot slot = avatarSlotValues[i];
            if (slot != item.slot && (item.hideSlots & slot) != 0)
            {
                UnWearItem(slot, saveToProfile);
                removedItem = true;
            }
        }

		// The new item is not registered yet, so this scan sees only previously worn items. Their
		// slots are collected first and unworn after the loop, because UnWearItem changes
		// equippedItemsVisible.
		foreach (var kvp in equippedItemsVisible)
		{
			if((kvp.Value.UsedSlots & item.UsedSlots) != 0 && !removeSlots.Contains(kvp.Key))
			{
				removeSlots.Add(kvp.Key);
			}
		}

		for (int i = 0; i < removeSlots.Count; i++)
		{
			UnWearItem(removeSlots[i], saveToProfile);
			removedItem = true;
		}
		removeSlots.Clear ();

        //wire model to bone
        GameObject bone = GetBone(item.slot); //wire all item children to this bone (eg shoes, pants,belt, etc)
        // The local transform is reset so that the prefab's own layout, which is relative to the
        // bone, is used unchanged.
        if (bone != null)
        {
            itemInstance.transform.parent = bone.transform;
            itemInstance.transform.localPosition = Vector3.zero;
            itemInstance.transform.localRotation = Quaternion.identity;
            itemInstance.transform.localScale = Vector3.one;
        }

		//wear opposite slot items
		if (item.slot == AvatarSlot.gloves || item.slot == AvatarSlot.shoes){
            // Gloves and shoes are worn on the right bone here and receive an X-mirrored copy on
            // the left bone.
            WearMirrorItem(item.slot, itemPrefab);
        }

        //hide default models
        if (item is DefaultModelItem) 
        {
            DefaultModelItem defaultModelItem = (DefaultModelItem)item;
            if (defaultModelItem.defaultModel != ClothModel.None)
            {
                GameObject clothModel = GetClothModel(defaultModelItem.defaultModel);
                if (clothModel == null)
                    throw new Exception("Item \"" + itemInstance.name + "\" cloth model not found!");

                //setup material and colors if assigned to match whole model
                if (defaultModelItem.clothMaterial != null)
                {
                    clothModel.renderer.material = defaultModelItem.clothMaterial;
					// The cloth material was just replaced, so the skin color is reapplied to the
					// cloth model and its child renderers.
					clothModel.GetComponentsInChildren<Renderer>(renderers);
					UpdateSkinColor(renderers);
                }
                //show body
                clothModel.SetActive(true);
                clothModel.SetLayerRecursively(gameObject.layer);

            }
        } 
        
        //register equiped item
        equippedItemsVisible[item.slot] = item;

        //save changes
        if (saveToProfile && itemEquipListener != null)
        {
            itemEquipListener(item, true);
        }

		//check hair clip mesh for hats and hair
		if ((item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair))
			CheckHairClipping ();

        // When something was removed, the freed slots are filled with defaults. That can call
        // WearItem again, but only for slots that are still empty, so the recursion ends.
        if(removedItem)
            WearDefaultItems(false);
        
		if(updateColors)
			UpdateColors(true);

		if (item.slot == AvatarSlot.head) {
			// A head item replaces the built-in head, so the head mesh and pupils are hidden until
			// UnWearItem restores them.
			SetHeadActive(false);
		}
        if(item.slot == AvatarSlot.hair) {
            // The hair collider is kept so that SetHeadItemPosition can rest a hat on the hair
            // surface.
            hairCollider = itemInstance.GetComponentInChildren<Collider>();
        }
        if(item.slot == AvatarSlot.hat || item.slot == AvatarSlot.hair)
        {
            SetHeadItemPosition();
        }

        return itemInstance;
    }

    /// <summary>
    /// Returns true only if an item was actually worn in the slot. The head, hair-clipping,
    /// hair-collider and hat-position updates run even for an empty slot, so their state still
    /// matches the slot being empty.
    /// </summary>
    public bool UnWearItem(AvatarSlot slot, bool saveToProfile)
    {
        WearableItem item = null;
        equippedItemsVisible.TryGetValue(slot, out item);

        if (item != null)
        {
            //set unwared item to save profile
            if (saveToProfile && itemEquipListener != null)
            {
                itemEquipListener(item, false); // callback
            } 

            if (item is DefaultModelItem)
            {
                DefaultModelItem defaultModelItem = (DefaultModelItem)item;
                if (defaultModelItem.defaultModel != ClothModel.None)
                {
                    GameObject clothModel = GetClothModel(defaultModelItem.defaultModel);
                    if (clothModel != null)
                    {
                        clothModel.SetActive(false);
                    }
                }
            }

            // The name is read before Destroy. The mirrored copy came from the same prefab as this
            // instance, so it carries the same instance name on the mirror bone.
            string itemName = item.gameObject.name;

            //unwear model
            Destroy(item.gameObject);

            //unwear slot opposite
            if (item.slot == AvatarSlot.gloves || item.slot == AvatarSlot.shoes) {
                GameObject mirrorBone = GetMirrorBone(item.slot);
                if (mirrorBone != null)
                {
                    Transform itemInstance = mirrorBone.transform.FindNotInActive (itemName);
                    if (itemInstance != null)
                    {
                        // The copy is deactivated at once because Destroy takes effect only at the
                        // end of the frame.
                        itemInstance.gameObject.SetActive(false);
                        Destroy(itemInstance.gameObject);
                    }
                }
            }

            equippedItemsVisible.Remove(slot);
        }

		if ((slot == AvatarSlot.hat || slot == AvatarSlot.hair))
			CheckHairClipping ();

        if(slot == AvatarSlot.hair)
            hairCollider = null;

		if (slot == AvatarSlot.head) {
            SetHeadActive(true);
		}

        if(slot == AvatarSlot.hat || slot == AvatarSlot.hair)
        {
            SetHeadItemPosition();
        }
     
        return item != null;
    }

    /// <summary>
    /// Drops the hat along the direction of its "Raycast" marker onto the nearer of the hair or
    /// head collider, then moves the hat model so that the marker sits on the hit point. It does
    /// nothing without a hat or a marker.
    /// </summary>
    private void SetHeadItemPosition()
    {
        if (!equippedItemsVisible.ContainsKey(AvatarSlot.hat))
        {
            return;
        }

        WearableItem hatItem = equippedItemsVisible[AvatarSlot.hat];
        Transform raycastTrans = hatItem.transform.FindTransformInChildren("Raycast");
        if (raycastTrans != null)
        {
            RaycastHit hairRaycast = new RaycastHit();
            RaycastHit headRaycast = new RaycastHit();
            bool hairHit = false, headHit = false;

            // The cast scales with the item. With lossyScale.x = 2, the ray starts 20 units behind
            // the marker along its forward axis and reaches up to 200 units.
            float itemScale = hatItem.transform.lossyScale.x;
            Ray ray = new Ray(raycastTrans.position - raycastTrans.forward * 10 * itemScale, raycastTrans.forward);
            if (hairCollider != null)
            {
                // Each collider is enabled only for its own cast and is disabled again right
                // after.
                hairCollider.enabled = true;
                hairHit = hairCollider.Raycast(ray, out hairRaycast, 100 * itemScale);
                hairCollider.enabled = false;
            }

            if (headCollider != null)
            {
                headCollider.enabled = true;
                headHit = headCollider.Raycast(ray, out headRaycast, 100 * itemScale);
                headCollider.enabled = false;
            }

            Vector3 hitPoint = Vector3.zero;
            if (hairHit)
            {
                hitPoint = hairRaycast.point;
            }
            if (headHit)
            {
                if (hairHit)
                {
                    // Squared distances are enough to compare which hit lies nearer to the ray
                    // origin, so no square root is needed.
                    float hairDist = (hitPoint - ray.origin).sqrMagnitude;
                    float headDist = (headRaycast.point - ray.origin).sqrMagnitude;
                    if (headDist < hairDist)
                    {
                        hitPoint = headRaycast.point;
                    }
                }
                else
                {
                    hitPoint = headRaycast.point;
                }
            }

            if (headHit || hairHit)
            {
                Transform model = FindModelTransform(hatItem.transform);
                // The marker-to-model distance is reapplied along the ray. For example, if the
                // marker is 0.2 below the model, the ray points straight down and the hit is at y
                // = 1.5, then the model moves to y = 1.7 and the marker to y = 1.5.
                Vector3 itemToRaycastOffset = raycastTrans.position - model.position;
                itemToRaycastOffset = ray.direction * itemToRaycastOffset.magnitude;
                model.position = hitPoint - itemToRaycastOffset;
                raycastTrans.position = model.position + itemToRaycastOffset;
            }
            else if (QuateVia.Game.IsDebugBuild)
            {
                Debug.LogWarning("Raycast didn't hit! " + hatItem.name);
            }
        }
    }

    /// <summary>
    /// Prefers a child named "Model" and otherwise falls back to the first child, so the item must
    /// have at least one child.
    /// </summary>
    private Transform FindModelTransform(Transform itemTrans)
    {
        Transform model = itemTrans.FindTransformInChildren("Model");
        if (model == null)
        {
            model = itemTrans.GetChild(0);
        }
        return model;
    }
	
    // head
	private void SetHeadActive(bool active)
	{
		headModel.SetActive (active);
		left_pupil.SetActive (active);
		right_pupil.SetActive (active);	
	}

	/// <summary>
	/// The copy gets a local scale of (-1, 1, 1), which mirrors the item across the bone's local X
	/// axis so that it fits the left side.
	/// </summary>
	private void WearMirrorItem(AvatarSlot slot, GameObject itemPrefab)
	{
		GameObject itemInstance = Instantiate(itemPrefab) as GameObject;
	    itemInstance.SetLayerRecursively(gameObject.layer);
		Vector3 vec = Vector3.one;
		vec.x = -1;

		GameObject bone = GetMirrorBone(slot); 
		if (bone != null) {
			itemInstance.transform.parent = bone.transform;
	        itemInstance.transform.localPosition = Vector3.zero;
			itemInstance.transform.localRotation = Quaternion.identity;
			itemInstance.transform.localScale = vec;
		}
	}

	/// <summary>
	/// Keeps the hair mesh consistent with the hat. With no hat, clipped hair is restored. With a
	/// hat but no hair, or a hat without a "ClipMesh" child, the clipper is reset. Only when both
	/// are present and have children is the hair clipped against the hat's ClipMesh.
	/// </summary>
	private void CheckHairClipping()
	{
		bool hat = equippedItemsVisible.ContainsKey (AvatarSlot.hat);
		bool hair = equippedItemsVisible.ContainsKey (AvatarSlot.hair);

		//no hat, just restore hair
		if (!hat) {
            if (hair && hairClipper != null && hairClipper.clipped)
                hairClipper.RestoreMesh ();
			return;
		}

		//hat, but no hair, reset shader
		if (!hair) {
			if (hairClipper != null && hairClipper.clipped)
				hairClipper.ResetHair ();
			return;
		}

		WearableItem hatItem = equippedItemsVisible[AvatarSlot.hat];
        if (hatItem.transform.childCount == 0)
            return;


        Transform clipMesh = hatItem.transform.FindTransformInChildren("ClipMesh");
		if (clipMesh == null) {
			if (hairClipper != null && hairClipper.clipped)
				hairClipper.ResetHair ();
			return;
        }

        WearableItem hairItem = equippedItemsVisible[AvatarSlot.hair];
        if (hairItem.transform.childCount == 0)
            return;

        if (hairClipper == null)
            hairClipper = gameObject.AddComponent<HairClipper>();

		Transform hairModelTrans = hairItem.transform.GetChild(0); //skip renderer always at child 0;
		hairClipper.ClipMesh (clipMesh, hairModelTrans);
    }

	/// <summary>
	/// Maps a ClothModel value to the built-in model child with the matching name. It returns null
	/// for None or for any unlisted value.
	/// </summary>
	internal GameObject GetClothModel(ClothModel itemModel)
	{
	    switch (itemModel)
		{
		    case ClothModel.DefaultShirt:   return modelInstance.transform.FindTransformInChildren ("Shirt").gameObject;
		    case ClothModel.DefaultDress:   return modelInstance.transform.FindTransformInChildren ("Dress").gameObject;
		    case ClothModel.DefaultHands:	return modelInstance.transform.FindTransformInChildren ("Hands").gameObject;
		    case ClothModel.DefaultPants:   return modelInstance.transform.FindTransformInChildren ("Pants").gameObject;
		    case ClothModel.DefaultFeet:	return modelInstance.transform.FindTransformInChildren ("Feet").gameObject;
		}
		return null;
	}

	/// <summary>
	/// Head-area slots attach to the head bone, and gloves and shoes to the right-side bones. Every
	/// other slot falls back to the skeleton root.
	/// </summary>
	internal GameObject GetBone(AvatarSlot slot)
	{
		switch (slot)
		{
			case AvatarSlot.hair: return headBone;
			case AvatarSlot.hat: return headBone;
			case AvatarSlot.leftHandItem: return leftHandBone;
			case AvatarSlot.rightHandItem: return rightHandBone;
			case AvatarSlot.gloves: return rightHandBone;
			case AvatarSlot.shoes: return rightFootBone;
			case AvatarSlot.faceItem: return headBone;
			case AvatarSlot.facialHair: return headBone;
			case AvatarSlot.head: return headBone;
            
		}
        
        return rootBone;
	}

	private GameObject GetMirrorBone(AvatarSlot slot)
	{
		switch (slot)
		{
		    case AvatarSlot.gloves: return leftHandBone;
		    case AvatarSlot.shoes: return leftFootBone;
        }
        return rootBone;
	}

    /// <summary>
    /// A girl morph weight of 100 selects the girl head shape and 0 the boy shape, each with its
    /// matching material. Any gender other than Boy takes the girl path.
    /// </summary>
    public void UpdateGender(bool updateColors = true)
	{
        if (!enabled) {
            updated |= UpdateType.Gender;
            return;
        }

		SkinnedMeshRenderer head = headModel.GetComponent<SkinnedMeshRenderer>();

		if (avatarCustomization.Gender != Gender.Boy)
		{
			head.SetBlendShapeWeight((int)Morphs.Girl, 100);
			head.material = femaleHeadMaterial;
		}
		else
		{
			head.SetBlendShapeWeight((int)Morphs.Girl, 0);
			head.material = maleHeadMaterial;
        }

        // Runs a deferred item rebuild here too, so that replaying a pending gender change also
        // brings any pending items up to date.
        if((updated & UpdateType.Items) == UpdateType.Items){
            UpdateItemsAndColors(updateColors);
        }

		if(updateColors)
			UpdateColors(true);

        updated = UpdateType.None;
    }

    /// <summary>
    /// The parameter is not read. Skin color goes on every non-eye renderer first, then clothes
    /// color goes on all of them except pants, and hair color is applied last.
    /// </summary>
    public void UpdateColors(bool updateColors = true)
    {
        if (!enabled) {
            updated |= UpdateType.Colors;
            return;
        }
        
        // Refreshes the shared renderers list so that items worn since the last call are colored
        // as well.
        LoadSkinnedMeshRenderers();
        UpdateSkinColor(renderers);
        UpdateClothesColor(renderers);
        UpdateHairColor();

        updated = UpdateType.None;
    }

    protected void UpdateHairColor()
    {
        if (equippedItemsVisible.ContainsKey(AvatarSlot.hair))
        {
            WearableItem hair = equippedItemsVisible[AvatarSlot.hair];
            Renderer renderer = hair.gameObject.GetComponentInChildren<MeshRenderer>();
            if (renderer)
                SetMaterialColors("_HairColor", avatarCustomization.HairColor, renderer);
        }
        if (equippedItemsVisible.ContainsKey(AvatarSlot.facialHair))
        {
            WearableItem hair = equippedItemsVisible[AvatarSlot.facialHair];
            Renderer renderer = hair.gameObject.GetComponentInChildren<MeshRenderer>();
            if (renderer)
                SetMaterialColors("_HairColor", avatarCustomization.HairColor, renderer);
        }
    }

    /// <summary>
    /// With no list, this reloads the shared renderer list. Callers that pass a list avoid that
    /// extra scene query.
    /// </summary>
    protected void UpdateSkinColor(List<Renderer> renderersList = null)
    {
        if (renderersList == null)
            renderersList = LoadSkinnedMeshRenderers();

        SetMaterialColors("_SkinColor", avatarCustomization.SkinColor, renderersList);
    }

    protected void UpdateClothesColor(List<Renderer> renderersList = null)
    {
        if(renderersList == null)
            renderersList = LoadSkinnedMeshRenderers();

        if (equippedItemsVisible.ContainsKey(AvatarSlot.pants))
        {
            //colorize separately
            for (int i = 0; i < renderersList.Count; i++)
            {
                // The pants renderer gets PantsColor and is then removed from the list, so the
                // _ClothesColor pass below does not overwrite it. This edits the caller's list,
                // which in UpdateColors is the shared renderers field.
                if ("Pants" == renderersList[i].name)
                {
                    UpdatePantsColor(renderersList[i]);
                    renderersList.RemoveAt(i);
                    break;
                }
            }
        }

        SetMaterialColors("_ClothesColor", avatarCustomization.ClothesColor, renderersList);
     
        if (equippedItemsVisible.ContainsKey(AvatarSlot.hat))
        {
            //setup hat color
            WearableItem hat = equippedItemsVisible[AvatarSlot.hat];
            // The hat's _ItemColor follows the clothes color, not a separate color.
            Renderer hatRenderer = hat.gameObject.GetComponentInChildren<Renderer>();
            SetMaterialColors("_ItemColor", avatarCustomization.ClothesColor, hatRenderer);
        }
    }

	protected void UpdatePantsColor(Renderer pantsRenderer = null)
	{
		if (equippedItemsVisible.ContainsKey (AvatarSlot.pants)) {

			if(pantsRenderer == null)
			{
				pantsRenderer = GetRenderer("Pants");
			}
			
			if(pantsRenderer != null)
				SetMaterialColors ("_ClothesColor", avatarCustomization.PantsColor, pantsRenderer);
			else
				Debug.LogWarning("No pants renderer");
		}
	}

	private Renderer GetRenderer(string name, List<Renderer> renderersList = null)
	{
		if (renderersList == null)
			renderersList = LoadSkinnedMeshRenderers();

		for (int i = 0; i < renderersList.Count; i++)
		{
			// Matches the exact, case-sensitive renderer name and returns the first match, or null
			// if none matches.
			if(name == renderersList[i].name){
				return renderersList[i];
			}
		}
		return null;
	}

    private void SetMaterialColors(string propertyName, Color color, List<Renderer> rendererList)
    {
        if (rendererList != null)
        {
            for (int i = 0; i < rendererList.Count; i++)
            {
                // Sets the color on every renderer in the list. A null list is skipped without a
                // warning, unlike the single-renderer overload.
                rendererList[i].material.SetColor(propertyName, color);
            }
        }
    }

    private void SetMaterialColors(string propertyName, Color color, Renderer itemRenderer)
    {
        if (itemRenderer == null){
            if (QuateVia.Game.IsDebugBuild) {
                Debug.LogWarning("No renderer");
            }
            return;
        }
        if (itemRenderer.material == null){
            if (QuateVia.Game.IsDebugBuild) {
                Debug.LogWarning("No material in rendeder " + itemRenderer.name);
            }
            return;
        }

        itemRenderer.material.SetColor(propertyName, color);
    }


    /// <summary>
    /// Collects every active Renderer under this object, not only skinned ones, into the shared
    /// list. It removes any whose name contains "eye" or "pupil" so that skin and clothes colors
    /// never tint the eyes. The loop runs backwards so that RemoveAt does not shift entries that
    /// are still to be checked.
    /// </summary>
    private List<Renderer> LoadSkinnedMeshRenderers()
	{
        //get skinned mesh renderers for current instance
        gameObject.GetComponentsInChildren<Renderer>(renderers);

        //filter by name, remove eyes
        for (int i = renderers.Count - 1; i >= 0; i--)
        {
            var renderer = renderers[i];
            if (renderer.name.Contains ("eye") || renderer.name.Contains("pupil")) {
                renderers.RemoveAt(i);
            }
        }
        return renderers;
	}

    internal Bounds GetBounds()
    {
        gameObject.GetComponentsInChildren<Renderer>(renderers);
        // Starts from the first renderer's bounds so that the world origin is not pulled into the
        // box. With no renderers, it returns an empty Bounds at the origin.
        Bounds avatarBounds = renderers.Count > 0 ? renderers[0].bounds : new Bounds();
        for (int i = 0; i < renderers.Count; i++)
            avatarBounds.Encapsulate(renderers[i].bounds);
        return avatarBounds;
    }

    /// <summary>
    /// Combines the head, hands, feet and default hand and foot models, so the result ignores held
    /// items and other loose attachments.
    /// </summary>
    internal Bounds GetMinimalBounds()
    {
        Bounds avatarBounds = GetBounds(headBone);

        avatarBounds.Encapsulate(GetBounds(headModel));
        avatarBounds.Encapsulate(GetBounds(leftFootBone));
        avatarBounds.Encapsulate(GetBounds(rightFootBone));
        avatarBounds.Encapsulate(GetBounds(leftHandBone));
        avatarBounds.Encapsulate(GetBounds(rightHandBone));
        avatarBounds.Encapsulate(GetBounds(feetModel));
        avatarBounds.Encapsulate(GetBounds(handsModel));

        return avatarBounds;
    }

    private Bounds GetBounds(GameObject gameObject)
    {
        Renderer renderer = gameObject.GetComponentInChildren<Renderer>();
        if(renderer != null)
            return renderer.bounds;
        // A part without a renderer adds only its position, as a zero-size box, so it still
        // extends the combined bounds to that point.
        return new Bounds(gameObject.transform.position, Vector3.zero);
    }
}
