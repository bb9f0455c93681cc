/*
 * Shows the shared tooltip for one trial block while it is pressed and hides it on release;
 * ItemStats.SetItem fills its fields.
 */
using QuateVia.Protobuf.Logging;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.statistics
{
    public class ItemTrialTooltip : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public ItemStatsTooltip tooltipObj;
        public ProtoMiniLogTrial trial;
        public int tryNumber;
        
        #region IPointerDownHandler implementation

        public void OnPointerDown(PointerEventData eventData)
        {
            tooltipObj.SetTrial(trial, tryNumber);
            tooltipObj.gameObject.SetActive(true);
            // Set after activation from the block's world position, so the tooltip appears over
            // the pressed block.
            tooltipObj.transform.position = transform.position;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            tooltipObj.gameObject.SetActive(false);
        }

        #endregion
    }
}
