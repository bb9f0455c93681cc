/*
 * Diggable tile whose renderer can be shown or hidden directly, and which returns itself to its
 * pool once digging reaches 1.
 */
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class RockBlock : DiggableBlock
    {
        public bool IsVisible
        {
            get
            {
                return CurrentRenderer.enabled;
            }
            set
            {
                // UpdateProgress turns the renderer back on whenever progress changes below 1,
                // which overrides this setting.
                CurrentRenderer.enabled = value;
            }
        }

        public override float DiggingProgress
        {
            get
            {
                return base.DiggingProgress;
            }
            set
            {
                base.DiggingProgress = value;
                // Checks the unclamped value, so 1.5 also recycles after the base has clamped
                // progress to 1.
                if (value >= 1f)
                {
                    this.Recycle();
                }
            }
        }
    }
}
