/*
 * Sentence-forming word tiles and the floating copy used to drag them. A DraggableText never moves
 * itself: beginning a drag asks its SentencePanel to ShowClone. SetOriginalObject then retargets
 * the drag to a DraggableClone, which follows the pointer, marks the WordPosition under it as a
 * potential drop and passes the release point to SentencePanel.EndCloneDrag. Clicking a tile
 * instead asks the panel to toggle it. A tile's normal alpha is 0 while InPlace, except while
 * highlighted.
 */
using QuateVia.ingame.sentenceforming;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming {
	public class DraggableClone : MonoBehaviour, IDragHandler, IEndDragHandler {

		#region COMPONENTS
		[SerializeField]
		private SentencePanel sentencePanel;
		[SerializeField]
		private RectTransform rectTrans;
		[SerializeField]
		private TextMeshProUGUI text;
		[SerializeField]
		private Camera cam;
		#endregion

		public SentenceTrialObject originalObject {
			get; private set;
		}

		public WordPosition newHolder {
			get; private set;
		}

		private WordPosition originalHolder;
		private Vector2 dragOffset = Vector2.zero;

		/// <summary>
		/// Prepares the clone for a new drag. It remembers where the word came from, highlights the
		/// source tile, copies its text and position, and redirects pointerDrag so the rest of this
		/// gesture reaches the clone.
		/// </summary>
		public void SetOriginalObject(SentenceTrialObject original, PointerEventData eventData) {
			newHolder = null;
			originalHolder = original.draggableText.Holder;
			originalObject = original;
			originalObject.draggableText.Highlight = true;
			text.text = originalObject.text.text;
			rectTrans.position = original.transform.position;
			EventSystem.current.SetSelectedGameObject(gameObject);
			eventData.selectedObject = gameObject;
			eventData.pointerDrag = gameObject;
			// SetDraggedPosition keeps the pointer at this offset from the clone's pivot. With a
			// height of 40, the pointer stays 20 units below the pivot, so the clone floats above
			// it.
			dragOffset = new Vector2(0.0f, -rectTrans.rect.height * 0.5f);
			eventData.Use();
		}

		public void OnDrag(PointerEventData eventData) {
			SetDraggedPosition(eventData.position);

			//Move inside triggers, to highlight where we would go
			WordPosition newHolder = sentencePanel.PosOnHolder(eventData.position);
			// Clears the previous mark when the pointer moves to another holder, but never touches
			// the original holder's state.
			if (this.newHolder != null && this.newHolder != newHolder && this.newHolder != originalHolder) {
				this.newHolder.SetPotential(false);
			}
			// Over the original holder nothing new is marked, and newHolder keeps pointing at the
			// last holder, whose mark was just cleared.
			if(newHolder != originalHolder) {
				this.newHolder = newHolder;
				if(this.newHolder != null) {
					this.newHolder.SetPotential(true);
				}
			}
		}

		public void OnEndDrag(PointerEventData eventData) {
			if(newHolder != null) {
				newHolder.SetPotential(false);
			}
			originalObject.draggableText.Highlight = false;
			// The panel decides the outcome from the release point; this side only clears marks
			// and highlight.
			sentencePanel.EndCloneDrag(eventData.position);
			newHolder = null;
		}

		private void SetDraggedPosition(Vector2 position) {
			Vector2 localPointerPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				rectTrans, position, cam, out localPointerPosition);
			// localPointerPosition is the pointer relative to the clone's pivot, so shifting by it
			// minus dragOffset leaves the pointer exactly at dragOffset.
			rectTrans.anchoredPosition += localPointerPosition - dragOffset;
		}
	}

	[RequireComponent(typeof(CanvasGroup))]
	public class DraggableText : Selectable, IBeginDragHandler, IPointerClickHandler, IDragHandler {

		#region COMPONENTS
		[SerializeField]
		private SentenceTrialObject trialObject;
		#endregion

		private bool _inPlace = false;
		/// <summary>
		/// Setting InPlace changes only the alpha of the ColorBlock normal colour, 0 when placed
		/// and 1 otherwise.
		/// </summary>
		public bool InPlace {
			get {
				return _inPlace;
			}
			set {
				_inPlace = value;
				SetNormalColorAlpha(_inPlace ? 0 : 1);
			}
		}

		private RectTransform itemsHolder {
			get; set;
		}
		private Camera itemsCam {
			get; set;
		}

		private RectTransform rectTrans;
		private WordPosition _holder = null;
		public SentencePanel sentencePanelScript {
			get; set;
		}

		public WordPosition Holder {
			get { return _holder; }
			// Clearing the holder reparents the tile to itemsHolder with its local layout kept; a
			// non-null holder causes no reparenting here.
			set {
				_holder = value;
				if(_holder == null) {
					rectTrans.SetParent(itemsHolder, false);
				}
			}
		}

		private Color normalColor;

		[SerializeField]
		private Color highlightColor = Color.white;
		private bool _highlight;

		/// <summary>
		/// Write-only. Highlighting tints the image and forces full normal alpha, and clearing it
		/// restores the image colour captured in Awake and the alpha InPlace calls for.
		/// </summary>
		public bool Highlight {
			set {
				_highlight = value;
				if(_highlight) {
					image.color = highlightColor;
					SetNormalColorAlpha(1);
				} else {
					image.color = normalColor;
					SetNormalColorAlpha(InPlace ? 0 : 1);
				}
			}
		}

		protected override void Awake() {
			base.Awake();

			normalColor = image.color;
			rectTrans = transform as RectTransform;
		}

		/// <summary>
		/// Must run before any drag, click or Holder = null, which all use the panel or itemsHolder
		/// set here.
		/// </summary>
		public void Init(SentencePanel sentencePanel, RectTransform itemsHolder, Camera cam) {
			sentencePanelScript = sentencePanel;
			this.itemsHolder = itemsHolder;
			this.itemsCam = cam;
		}

		public void OnBeginDrag(PointerEventData eventData) {
			// A drag on a non-interactable tile creates no clone, so nothing moves.
			if (IsInteractable()) {
				sentencePanelScript.ShowClone(trialObject, eventData);
			}
		}

		/// <summary>
		/// Kept so the input module treats the tile as a drag target and calls OnBeginDrag.
		/// </summary>
		public void OnDrag(PointerEventData eventData) {
			//Dragging handled by Clone
		}

		public void SetNormalColorAlpha(int alpha) {
			// ColorBlock is a struct, so it is copied, changed and assigned back for the change to
			// apply.
			var cb = colors;
			Color nCol = cb.normalColor;
			nCol.a = alpha;
			cb.normalColor = nCol;
			colors = cb;
		}

		public void SetNormalColor(Color color) {
			var cb = colors;
			cb.normalColor = color;
			colors = cb;
		}

		internal void ResetPos() {
			// Unlike the Holder setter, this reparenting keeps the world position.
			rectTrans.SetParent(itemsHolder);
			InPlace = false;
			SetNormalColorAlpha(1);
		}

		#region CLICKING
		public void OnPointerClick(PointerEventData eventData) {
			// A click that ends a drag is ignored; otherwise the click plays a sound and the panel
			// toggles the word.
			if (!eventData.dragging && IsInteractable()) {
                SoundEngine.Instance.PlayClickEffect();
				sentencePanelScript.ToggleObject(trialObject);
            }
		}
		#endregion
	}
}
