/*
 * Diggable tile drawn over a cell's background. It copies the background's sprite and tints it
 * with a colour that subclasses can override. On reset, the digging state is cleared first and
 * then the colour and sprite are refreshed, which needs a BackgroundBlock under the same parent
 * group.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class ForegroundBlock : DiggableBlock
    {
        #region Accessors

        protected virtual Color ForegroundColor
        {
            get { return Ground.BlockColor; }
        }

        #endregion

        #region Private

        private BackgroundBlock GetBackgroundBlock()
        {
            Transform blockGroup = transform.parent;
            BackgroundBlock backgroundBlock = Ground.GetBlock<BackgroundBlock>(blockGroup);
            // Throws instead of returning null, so a foreground tile spawned into a group with no
            // background fails during ResetBlock.
            if (backgroundBlock == null)
            {
                throw new InvalidOperationException(String.Format("Unable to find BackgroundBlock for foreground block: {0}", this));
            }
            return backgroundBlock;
        }
        #endregion

        #region Unity
        protected virtual void Start()
        {
            UpdateColor();
        }
        #endregion

        #region Private
        protected void UpdateColor()
        {
            CurrentRenderer.color = ForegroundColor;
        }

        protected void UpdateSprite()
        {
            BackgroundBlock bg = GetBackgroundBlock();
            CurrentRenderer.sprite = bg.CurrentRenderer.sprite;
        }
        #endregion

        #region Public
        public override void ResetBlock()
        {
            base.ResetBlock();
            UpdateColor();
            UpdateSprite();
        }
        #endregion
    }
}
