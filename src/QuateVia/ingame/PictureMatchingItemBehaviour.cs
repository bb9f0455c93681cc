/*
 * Item behaviour for the picture matching game. After the base click handling it disables the grid
 * layout. It colours a selected item's frame correctColor when the item is a target and wrongColor
 * otherwise.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class PictureMatchingItemBehaviour : BaseItemBehaviour
    {
        [SerializeField]
        GridLayoutGroup itemGrid;

        [SerializeField]
        Color correctColor = Color.green;

        [SerializeField]
        Color wrongColor = Color.red;

        internal override void ItemClicked(BaseEvent e)
        {
            base.ItemClicked(e);

            // The grid stays off until PictureMatchingGame.GenerateTrial enables it again for the
            // next trial.
            itemGrid.enabled = false;
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject != null && trialObject.Item != null)
            {
                var itemFrame = trialObject.GetComponent<Image>();
                itemFrame.color = trialObject.Item.isTarget ? correctColor : wrongColor;
            }
        }
    }
}
