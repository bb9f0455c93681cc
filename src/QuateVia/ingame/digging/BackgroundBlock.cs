/*
 * Tile that sits behind each grid cell. Its tint follows the dug state, using DiggedBlockColor or
 * BlockColor from the owning Blocks, and its sprite is picked at random from that Blocks' sprite
 * list.
 */
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class BackgroundBlock : SpriteBlock
    {
        private bool _isDigged;

        public bool IsDigged
        {
            get
            {
                return _isDigged;
            }
            set
            {
                _isDigged = value;
                UpdateColor();
            }
        }

        /// <summary>
        /// Method for update color.
        /// </summary>
        private void UpdateColor()
        {
            CurrentRenderer.color = IsDigged ? Ground.DiggedBlockColor : Ground.BlockColor;
        }

        /// <summary>
        /// Method for random background sprite assignment each new background prefab.
        /// </summary>
        private void Start()
        {
            // Start runs only once per instance, so a pooled tile keeps the same random sprite
            // each time it is spawned again. Ground must already be set.
            UpdateColor();
            CurrentRenderer.sprite = Ground.BlockSprites[RandRange.RandInt(0, Ground.BlockSprites.Length)];
        }

        public override void ResetBlock()
        {
            base.ResetBlock();
            // Returns the tile to the undug colour when it comes back from the pool.
            IsDigged = false;
            UpdateColor();
        }
    }
}
