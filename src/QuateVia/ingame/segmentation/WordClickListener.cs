/*
 * Places pins by clicking the segmentation text. When HandlePinPosition resolves a click to a free
 * gap, a pin spawned from the prefab appears already snapped there and is registered with the
 * task. The drag callbacks only track whether a drag is under way, and clicks are ignored while
 * one is.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

using System;

namespace QuateVia.ingame.segmentation {
    public class WordClickListener : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler {
        public SegmentationTask segmentationModule;

        public PinContainer pinContainer;
        public Pin pinPrefab;

        private bool dragging;

        private Camera guiCam;

        private void Start() {
            guiCam = Game.GetGUICamera();
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, and fills empty
        /// references with the first matching objects in the scene.
        /// </summary>
        private void Reset() {
            if (segmentationModule == null) {
                segmentationModule = UnityEngine.Object.FindObjectOfType<SegmentationTask>();
            }

            if (pinContainer == null) {
                pinContainer = UnityEngine.Object.FindObjectOfType<PinContainer>();
            }
        }

        #region INPUT_EVENTS
        public void OnPointerClick(PointerEventData eventData) {
            // On release, the event system sends the click before OnEndDrag, so the click that
            // ends a drag still sees the flag set and is ignored.
            if (dragging) {
                return;
            }

            Vector3 worldPosition = guiCam.ScreenToWorldPoint(eventData.position);
            int newPinIndex, originalIndex;
            Vector3 pinPosition;
            // Passing -1 means no placed pin counts as this one, so any occupied gap is rejected.
            if(segmentationModule.HandlePinPosition(worldPosition, -1, out newPinIndex, out originalIndex, out pinPosition)) {
                Pin pin = Instantiate(pinPrefab);
                // It gets the same parent and container position as pins dragged out of
                // PinContainer, so both kinds behave alike when sent back.
                pin.transform.SetParent(pinContainer.transform.parent, false);
                pin.segmentationModule = segmentationModule;
                pin.containerPosition = pinContainer.transform.position;
                pin.pinIndex = newPinIndex;
                pin.originalIndex = originalIndex;

                pin.transform.position = pinPosition;

                if(!segmentationModule.pins.Contains(pin)) {
                    segmentationModule.pins.Add(pin);
                }

                segmentationModule.UpdateWisp();
            }
        }
        #endregion



        #region DRAGGING
        /// <summary>
        /// Although this interface is supposed to be Optional, it is required for getting updates when dragging!
        /// </summary>
        /// <param name="eventData"></param>
        public void OnBeginDrag(PointerEventData eventData) {
            // Setting the flag here is what lets OnPointerClick skip the click that ends the drag.
            dragging = true;
        }

        public void OnEndDrag(PointerEventData eventData) {
            dragging = false;
        }

        public void OnDrag(PointerEventData eventData) {
            //Nothing here
        }
        #endregion
    }
}
