/*
 * Block drawn by a SpriteRenderer, which is fetched on first use and cached. Its bounds come from
 * the sprite itself, so the tile's scale does not affect them.
 */
using UnityEngine;

namespace QuateVia.ingame.digging
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpriteBlock : Block
    {
        private SpriteRenderer _renderer;
        public SpriteRenderer CurrentRenderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<SpriteRenderer>();
                }
                return _renderer;
            }
        }

        public override Bounds GetBounds()
        {
            Bounds size = CurrentRenderer.sprite.bounds;
		    size.size = new Vector3(size.size.x, size.size.y, size.size.z);
		    return size;
        }

        /// <summary>
        /// Nothing to reset at this level; subclasses call this before doing their own reset.
        /// </summary>
        public override void ResetBlock()
        {
        }
    }
}
