/*
 * Tile that is dug away gradually. Progress from 0 to 1 fades a mask sprite that is rotated to
 * match the dig direction, and at full progress both the tile and its mask are hidden. ResetBlock
 * sets progress back to 0 and the direction to Down for every subclass.
 */
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public class DiggableBlock : SpriteBlock
    {
        #region Accessors
        [SerializeField]
        [Candlelight.PropertyBackingField("DiggingProgress")]
        private float _progress;
        /// <summary>
        /// Starts at Left, so the first ResetBlock changes it to Down and rotates the mask.
        /// </summary>
        private DigStep _direction = DigStep.Left;    

        public DigStep DiggingDirection
        {
            get
            {
                return _direction;
            }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    UpdateMaskDirection();
                }
            }
        }

        public virtual float DiggingProgress
        {
            get
            {
                return _progress;
            }
            set
            {
                // Out-of-range input is clamped, and changes smaller than 0.000001 are ignored
                // without touching the renderers.
                value = Mathf.Clamp(value, 0, 1);
                if (Mathf.Abs(_progress - value) > 0.000001f)
                {
                    _progress = value;
                    UpdateProgress();
                }
            }
        }

        public bool IsDigged
        {
            get
            {
                // Counts anything within a tiny margin below 1 as dug.
                return DiggingProgress >= 0.9999f;
            }
        }
        #endregion
        [SerializeField]
        private SpriteRenderer mask;

        /// <summary>
        /// Method for resetting block.
        /// </summary>
        public override void ResetBlock()
        {
            base.ResetBlock();
            // If progress is already 0, the setter skips UpdateProgress and renderer state is left
            // as it is.
            DiggingProgress = 0;
            DiggingDirection = DigStep.Down;
        }

        void UpdateMaskDirection()
        {
            // Rotates about z by 0 degrees for Left, 90 for Down and 180 for Right; any other
            // DigStep gets 0. These are world angles, so a rotated parent does not change them.
            Vector3 rotation = Vector3.zero;
            switch (DiggingDirection)
            {
                case DigStep.Left:
                    rotation = new Vector3(0, 0, 0);
                    break;
                case DigStep.Right:
                    rotation = new Vector3(0, 0, 180);
                    break;
                case DigStep.Down:
                    rotation = new Vector3(0, 0, 90);
                    break;
            }
            mask.transform.eulerAngles = rotation;
        }

        /// <summary>
        /// Method for Updating progress in crush stencil shader.
        /// </summary>
        void UpdateProgress()
        {
            float value = DiggingProgress;
            // The setter clamps, so the value reaches 1 only when fully dug. Anything below 1
            // turns both renderers back on, which is how a reset tile shows again.
            if (value >= 1)
            {
                CurrentRenderer.enabled = false;
                mask.enabled = false;
            }
            else
            {
                SetStencilThresholdValue(value);
                CurrentRenderer.enabled = true;
                mask.enabled = true;
            }
        }

        void SetStencilThresholdValue(float value)
        {
            Color color = mask.color;
            // Mask alpha falls as digging advances; for example, progress 0.25 gives alpha 0.75.
            color.a = Mathf.Clamp01(1f - value);
            mask.color = color;
        }
    }
}
