/*
 * Foreground tile drawn in the item colour while active and in the normal tile colour otherwise.
 * Changing IsActive recolours it at once, and reset makes it active again.
 */
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class ItemBlock : ForegroundBlock
    {
        private bool _isActive = true;

        protected override Color ForegroundColor
        {
            get
            {
                return IsActive ? Ground.ItemBlockColor : Ground.BlockColor;
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    UpdateColor();
                }
            }
        }

        public override void ResetBlock()
        {
            base.ResetBlock();
            // The base reset has already recoloured using the old state; if the tile was inactive,
            // the setter recolours it again.
            IsActive = true;
        }
    }
}
