/*
 * A selectable source of pins. Beginning a drag on it spawns a new Pin beside it and hands the
 * rest of the drag to that pin, whose own handlers then place or return it. Its particles show
 * only while it is interactable.
 */
using QuateVia.sound;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.segmentation {
    public class PinContainer : Selectable, IBeginDragHandler, IDragHandler {
        public Pin pinPrefab;

        private Pin draggedPin;

        public SegmentationTask segmentationModule;

        public ParticleSystem particles;

        private void Update() {
            particles.gameObject.SetActive(IsInteractable());
        }

        #region DRAGGING
        public void OnBeginDrag(PointerEventData eventData) {
            draggedPin = Instantiate(pinPrefab);
            draggedPin.transform.SetParent(transform.parent, false);
            draggedPin.segmentationModule = segmentationModule;
            draggedPin.containerPosition = transform.position;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(draggedPin.gameObject);
            eventData.selectedObject = draggedPin.gameObject;
            // Reassigning pointerDrag routes the remaining OnDrag and OnEndDrag calls of this
            // gesture to the new pin instead of the container.
            eventData.pointerDrag = draggedPin.gameObject;
            eventData.Use();
        }

        /// <summary>
        /// Empty, but implementing IDragHandler is what makes the input module choose this object
        /// as the drag target, so OnBeginDrag fires.
        /// </summary>
        public void OnDrag(PointerEventData eventData) {

        }
        #endregion
    }
}
