/*
 * A marker the player drops into a gap between characters of the segmentation text. On each drag
 * move, the pin asks the owning SegmentationTask whether the pointer is over a free gap. If it is,
 * the pin snaps there and records the gap's indices; otherwise it follows the pointer. On release,
 * a snapped pin joins the task's pins list. A pin that did not snap is removed from the list and
 * flown back to its container, where it is destroyed; clicking a placed pin does the same. Pins
 * compare by pinIndex so the task can sort them into text order.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Prime31.GoKitLite;

using System.Collections.Generic;

namespace QuateVia.ingame.segmentation {
    public class Pin : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, System.IComparable<Pin> {
        public SegmentationTask segmentationModule;

        /// <summary>
        /// Whether the latest OnDrag snapped to a gap; OnEndDrag reads it to decide whether to keep
        /// or return the pin.
        /// </summary>
        private bool positioned;

        /// <summary>
        /// originalIndex is the gap's position in the spaced sentence, while pinIndex counts
        /// characters in the displayed, spaceless text.
        /// </summary>
        public int originalIndex { get; set; }
        public int pinIndex { get; set; }

        /// <summary>
        /// World position of the container the pin came from; BackToContainer flies the pin there.
        /// </summary>
        public Vector3 containerPosition { get; set; }

        private Camera guiCam;

        private void OnEnable() {
            guiCam = Game.GetGUICamera();
            // Each newly enabled pin starts at -1, so it holds no gap until it snaps.
            pinIndex = -1;
        }

        #region DRAGGING
        public void OnBeginDrag(PointerEventData eventData) {
        }

        public void OnDrag(PointerEventData eventData) {
            positioned = false;

            Vector3 worldPosition = guiCam.ScreenToWorldPoint(eventData.position);
            worldPosition.z = 0.0f;

            int newPinIndex, originalIndex;
            Vector3 pinPosition;
            // Passing the current pinIndex lets the pin keep its own gap, because IndexReserved
            // treats that index as free. The local originalIndex shadows the property, hence the
            // this. qualifier below.
            positioned = segmentationModule.HandlePinPosition(worldPosition, pinIndex, out newPinIndex, out originalIndex, out pinPosition);

            if (positioned) {
                pinIndex = newPinIndex;
                this.originalIndex = originalIndex;
                transform.position = pinPosition;
            } else {
                // Off any valid gap the pin just follows the pointer on the z = 0 plane, and
                // pinIndex keeps its last snapped value.
                transform.position = worldPosition;
            }
        }

        /// <summary>
        /// The Contains checks keep the list free of duplicates whether the pin was already placed
        /// or is new.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData) {
            if(positioned) {
                if(!segmentationModule.pins.Contains(this)) {
                    segmentationModule.pins.Add(this);
                }
            } else {
                if(segmentationModule.pins.Contains(this)) {
                    segmentationModule.pins.Remove(this);
                }

                BackToContainer();
            }

            segmentationModule.UpdateWisp();
        }
        #endregion

        /// <summary>
        /// A pin sorts before null. Pins still at -1 sort ahead of every snapped pin.
        /// </summary>
        public int CompareTo(Pin other) {
            if(other == null) {
                return -1;
            }

            return pinIndex.CompareTo(other.pinIndex);
        }

        public void BackToContainer() {
            Vector3 delta = containerPosition - transform.position;
            float dist = delta.magnitude;
            // The flight takes one second per 10 units of distance, so a pin 5 units away returns
            // in 0.5 seconds. Disabling the component stops the event system from sending it
            // further pointer events, while the coroutine started below keeps running.
            float time = dist / 10.0f;
            enabled = false;
            // The pin spins a quarter turn, randomly clockwise or counterclockwise, on its way
            // back.
            Vector3 targetRot = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0, 2) > 0 ? 90 : -90);
            TweenFlow tween = new TweenFlow()
                .add(0.0f, () => GoKitLite.instance.localRotationTo(transform, time, targetRot, true)
                            .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut))
                .add(0.0f, () => GoKitLite.instance.positionTo(transform, time, containerPosition, false)
                            .setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut))
                .setCompletionHandler(() => Destroy(gameObject));
            
            StartCoroutine(tween.start());
        }

        #region CLICKING
        /// <summary>
        /// A click removes the pin from the placed list if it is there and always sends it back.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (segmentationModule.pins.Contains(this)) {
                segmentationModule.pins.Remove(this);
            }

            BackToContainer();
            segmentationModule.UpdateWisp();
        }
        #endregion
    }
}
