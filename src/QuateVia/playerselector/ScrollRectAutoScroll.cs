using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace QuateVia.playerselector {

	/// <summary>
	/// Snaps a horizontal ScrollRect so that one of its (active) content elements is in the center.
	/// The content is expected to be padded so that the first and the last element can be centered.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectAutoScroll : MonoBehaviour, IBeginDragHandler, IEndDragHandler {

		/// <summary>
		/// Below this speed the flick has died out; in Update this starts the snap to the nearest
		/// element.
		/// </summary>
		public float snapSpeed = 10f;
		public float snapVelocityLimit = 50f;

		private ScrollRect scrollRect;
		private bool dragging = false;
		private bool moving = false;
		private float targetPosition;

		/// <summary>
		/// True when the scroll is not dragged and has come to rest on an element.
		/// </summary>
		public bool Stopped { get; private set; }

		void Awake () {
			scrollRect = GetComponent<ScrollRect> ();
			Stopped = true;
		}

		int ElementCount () {
			int count = 0;
			Transform content = scrollRect.content;
			for (int i = 0; i < content.childCount; ++i) {
				if (content.GetChild (i).gameObject.activeSelf)
					++count;
			}
			return count;
		}

		/// <summary>
		/// Index of the (active) element nearest to the center of the view.
		/// </summary>
		public int GetCenterIndex () {
			int count = ElementCount ();
			if (count <= 1)
				return 0;
			// Assumes evenly spaced elements, so the normalized position maps linearly to an
			// index. Example: 5 elements at position 0.6 give 0.6 × 4 = 2.4, which is index 2.
			return Mathf.Clamp (Mathf.RoundToInt (scrollRect.horizontalNormalizedPosition * (count - 1)), 0, count - 1);
		}

		/// <summary>
		/// Scrolls smoothly until the element at the index is in the center.
		/// </summary>
		public void ScrollToTarget (int index) {
			int count = ElementCount ();
			// This is the inverse of GetCenterIndex. Index 3 of 5 gives 0.75, and an out-of-range
			// index is clamped to an end.
			targetPosition = count <= 1 ? 0f : Mathf.Clamp01 ((float)index / (count - 1));
			// Drops the inertia left from a drag so it does not fight the lerp below.
			scrollRect.StopMovement ();
			moving = true;
			Stopped = false;
		}

		public void OnBeginDrag (PointerEventData eventData) {
			dragging = true;
			moving = false;
			Stopped = false;
		}

		public void OnEndDrag (PointerEventData eventData) {
			dragging = false;
		}

		void Update () {
			if (dragging)
				return;

			if (moving) {
				float position = Mathf.Lerp (scrollRect.horizontalNormalizedPosition, targetPosition, Mathf.Clamp01 (Time.deltaTime * snapSpeed));
				// The lerp only ever approaches the target, so this threshold is what ends the
				// move and sets Stopped.
				if (Mathf.Abs (position - targetPosition) < 0.001f) {
					position = targetPosition;
					moving = false;
					Stopped = true;
				}
				scrollRect.horizontalNormalizedPosition = position;
			} else if (!Stopped && scrollRect.velocity.magnitude < snapVelocityLimit) {
				ScrollToTarget (GetCenterIndex ());
			}
		}
	}
}
