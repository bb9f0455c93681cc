/*
 * One sticker button used in three roles: a buyable item in the shop grid, a pending sticker in
 * the buy panel and a placed sticker on a page. Shop stickers carry a price tag and start a
 * purchase on click, while pending and placed stickers are draggable. A drop clamps the sticker
 * inside its parent, writes the position into its proto entry and, for pending ones, places it on
 * the current page. PositionAndScale caches the RectTransform used by BuyingAnimation and
 * CatchDrop, so it must run first.
 */
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using QuateVia.sound;
using QuateVia.ValtaNix.serialization;
using ProtoSticker = QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker;

public class StickerObject : MonoBehaviour {
	public int StickerID { get; set; }
	public ProtoSticker sticker;

	private RectTransform rect;

	public StickerShop stickershop;

	public GameObject priceTag;
	public PriceTag priceCoins;

	/// <summary>
	/// Reads and writes go through priceCoins; without it the price is 0 and writes are ignored.
	/// </summary>
	public int Price { 
		get {
			if(priceCoins == null) {
				return 0;
			}
			return priceCoins.Price;
		}
		set {
			if(priceCoins != null) {
				priceCoins.Price = value;
			}
		}
	}

	private RectTransform parent;
	private bool tooExpensive;
	/// <summary>
	/// The tag is recolored only when the value changes.
	/// </summary>
	public bool TooExpensive { 
		get {
			return this.tooExpensive;
		} set {
			if(this.tooExpensive != value) {
				this.tooExpensive = value;
				if(priceTag != null) {
					priceTag.GetComponent<Image>().color = value ? ShopCard.PRICETAG_EXPENSIVE_COLOR : ShopCard.PRICETAG_DEFAULT_COLOR;
				}
			}
		}
	}

	public float animationtime = 3F;

	public bool IsPending { get; set; }

	/// <summary>
	/// Sets the sprite at native size, then either tweens to pos over half a second or places it at
	/// once; returns the tween, or null when not animated.
	/// </summary>
	public GoKitLite.Tween PositionAndScale(Vector3 pos, Vector3 scale, Sprite sprite, bool animatePosition = false) {
		rect = GetComponent<RectTransform>();
		GetComponent<Image>().sprite = sprite;
		GetComponent<Image>().SetNativeSize();
		GoKitLite.Tween tween = null;
		if(animatePosition) {
			tween = GoKitLite.instance.localPositionTo(this.rect, 0.5f, pos).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
		} else {
			rect.localPosition = pos;
		}
		rect.localScale = scale;
		return tween;
	}

	public void SetDragParent(RectTransform parent) {
		this.parent = parent;
		GetComponent<uGUIDraggableButton>().rectParent = parent;
	}

	/// <summary>
	/// Replaces earlier click, drop and drag-begin listeners. A pending sticker, once dragged, is
	/// reparented to dragparent keeping its world position, so it can leave the buy panel.
	/// </summary>
	public void SetDraggable(StickerBookModule module, RectTransform dragparent) {
		uGUIDraggableButton dragButton = this.GetComponent<uGUIDraggableButton>();

		parent = dragparent;
		this.GetComponent<Button>().onClick.RemoveAllListeners();
		dragButton.rectParent = parent;
		dragButton.interactable = true;
		dragButton.dragEnabled = true;
		dragButton.OnDrop.RemoveAllListeners();
		dragButton.OnDrop.AddListener(() => {
			CatchDrop(module);
		});
		dragButton.OnDragBegin.RemoveAllListeners();
		if(IsPending) {
			dragButton.OnDragBegin.AddListener(() => {
				this.transform.SetParent(dragparent, true);
				SetDragParent(module.stickerObjectContainer as RectTransform);
			});
		}
	}

	public void SetBuyable(int price, int id) {
		this.Price = price;
		StickerID = id;
		if(priceTag != null) {
			priceTag.SetActive(true);
		}
		GetComponent<Button>().onClick.AddListener(() => BuySticker());
	}

	private void BuySticker() {
		this.stickershop = GameObject.FindObjectOfType<StickerShop>();
		this.stickershop.StartCoroutine(this.stickershop.HandleStickerBuying(this));
	}

	public IEnumerator BuyingAnimation() {
		this.rect.localScale = new Vector3(1.5F, 1.5F, 1.5F);
		Image img = GetComponent<Image>();
		img.SetNativeSize();
		this.rect.localPosition = Vector3.zero;
		GoKitLite.instance.scaleFrom(this.rect, animationtime, new Vector3(0.1F, 0.1F, 0.1F)).setEaseFunction(GoKitLiteEasing.Back.EaseOut);
		yield return new WaitForSeconds(animationtime);
	}

	/// <summary>
	/// Clamps the centre so the whole sticker stays inside the parent rect: with a parent spanning
	/// x -500 to 500 and a 200-wide sticker the range is -400 to 400, so x 450 tweens to 400. The
	/// clamped target is stored at once, before the tween ends.
	/// </summary>
	public void CatchDrop(StickerBookModule module) {
		float hw = this.rect.rect.width * 0.5f;
		float hh = this.rect.rect.height * 0.5f;

		Rect drift = this.parent.rect;
		drift.xMin += hw;
		drift.xMax -= hw;
		drift.yMin += hh;
		drift.yMax -= hh;

		Vector3 pos = rect.localPosition;
		if (pos.x < drift.xMin || pos.x > drift.xMax || pos.y < drift.yMin || pos.y > drift.yMax) {
			pos.x = Mathf.Clamp(pos.x, drift.xMin, drift.xMax);
			pos.y = Mathf.Clamp(pos.y, drift.yMin, drift.yMax);
			GoKitLite.instance.localPositionTo(this.rect, 0.1f, pos).setEaseFunction(GoKitLiteEasing.Quadratic.EaseOut);
			this.sticker.position = ProtoConversion.Vec3ToProto(pos);
		} else {
			this.sticker.position = ProtoConversion.Vec3ToProto(pos);
		}

		if(IsPending) {
			module.PlaceStickerToCurrentPage(this, false);
		}
		module.SendStickerToTop(this);

		SoundEngine.Instance.Play(module.placeStickerSound);
	}

	/// <summary>
	/// Shared buffer reused so no list is allocated per call; it is cleared after each use.
	/// </summary>
	private static List<LayoutElement> tmpList = new List<LayoutElement>();
	public void EnableLayout(bool enabled) {
		priceTag.GetComponent<LayoutGroup>().enabled = enabled;
		base.GetComponentsInChildren<LayoutElement>(true, tmpList);
		for(int i = 0; i < tmpList.Count; i++) {
			tmpList[i].enabled = enabled;
		}
		tmpList.Clear();
	}
}
