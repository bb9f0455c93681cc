using QuateVia.avatar;
using Prime31.GoKitLite;
using Candlelight;
using System.Collections;
using UnityEngine;

/// <summary>
/// A balloon behaviour.
/// Includes methods to change the balloon's scale and get different colors.
/// </summary>
/// 
namespace QuateVia.ingame.balloongame
{
    public class Balloon : MonoBehaviour
    {
        private Transform stub;

        private Transform ropePosition;
        private float stubDistance;

        private Vector3 originalScale;
        private float originalStubDistance;

        public SpriteColorHighlighter hilighter;
        public SpriteColorHighlighter stubColor;

        [PropertyBackingField("Scale"), SerializeField]
        private float _scale = 1f;

        private int scaleTweenId = -1;

        /// <summary>
        /// Set or get the balloon's scale.
        /// </summary>
        /// <value>The scale.</value>
        public float Scale
        {
            get { return _scale; }
            set
            {
                // Outside play mode the setter does nothing, so inspector edits only change the
                // serialized field.
                if (!Application.isPlaying)
                {
                    return;
                }

                // Changes of 0.0001 or less are ignored.
                if (Mathf.Abs(value - _scale) > 0.0001f)
                {
                    SetScale(value);
                }
            }
        }

        /// <summary>
        /// The balloon's original color.
        /// </summary>
        /// <value>The color of the original.</value>
        public Color OriginalColor { get; set; }

        /// <summary>
        /// The balloon's color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get
            {
                // Returns OriginalColor rather than the colour last set, so the timed ChangeColors
                // always restores the original.
                if (hilighter != null)
                {
                    return OriginalColor;
                }
                return Color.white;
            }

            set
            {
                if (hilighter != null)
                {
                    hilighter.SetSpriteColors(value);
                    // stubColor must be assigned whenever hilighter is.
                    stubColor.SetSpriteColors(value);                 
                }
            }
        }

        /// <summary>
        /// Animates the balloon's scale.
        /// </summary>
        /// <returns>The inflate.</returns>
        /// <param name="fromScale">From scale.</param>
        /// <param name="toScale">To scale.</param>
        /// <param name="duration">Duration.</param>
        public IEnumerator Inflate(float fromScale, float toScale, float duration)
        {
            Scale = fromScale;

            // Tweens the Scale property by name, so renaming the property breaks this. The id is
            // kept so OnDestroy can stop the tween.
            scaleTweenId = GoKitLite.instance.propertyTween((ITweenable) new FloatTweenProperty(this, "Scale", toScale, false), duration).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

            // The loop also ends if the tween manager has been destroyed.
            while (GoKitLite.instance != null && GoKitLite.instance.isTweenActive(scaleTweenId))
            {
                yield return null;
            }
        }

        void OnDestroy()
        {
            // The manager may already be gone during teardown.
            if (GoKitLite.instance != null)
            {
                GoKitLite.instance.stopTween(scaleTweenId, false);
            }
        }

        // Use this for initialization
        void Awake()
        {
            // Unlike the Color property, Awake needs hilighter assigned.
            hilighter.baseColor = RandomItemColors.GetNiceRandomColor();
            hilighter.SetSpriteColors(hilighter.baseColor);
            OriginalColor = hilighter.baseColor;

            stub = transform.Find("Stub");

            var spawnPosition = PlayerAvatar.FindActivePlayerAvatar();
            // Requires an active player avatar with a CharacterHangerHinge child when Awake runs.
            ropePosition = spawnPosition.GetComponentInChildren<CharacterHangerHinge>().transform;

            // Measured at the authored size, so later scale factors apply to it.
            stubDistance = Vector3.Distance(transform.position, stub.position);
            originalStubDistance = stubDistance;

            // Captured before SetScale so factors apply to the authored size. For example, (2, 2,
            // 1) at scale 1.5 becomes (3, 3, 1).
            originalScale = transform.localScale;
            // Calls SetScale directly, bypassing the setter's play-mode check and threshold, so
            // the serialized value is always applied.
            SetScale(_scale);
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 orientation = (ropePosition.position - transform.position).normalized;
            // Keeps the stub at stubDistance from the balloon, on the side facing the rope.
            stub.position = transform.position + orientation * stubDistance;

            // Converts radians to degrees. Pointing straight down, (0, -1) gives -90, so the
            // stub's rotation is 0.
            float rotAngle = Mathf.Atan2(orientation.y, orientation.x) * 180 / Mathf.PI;
            stub.rotation = Quaternion.Euler(0, 0, rotAngle + 90);
        }

        /// <summary>
        /// Scales the balloon down, and back to original size.
        /// Used for explosion animation.
        /// </summary>
        /// <returns>The popping.</returns>
        public IEnumerator BalloonDownScaling()
        {
            float originalScale = Scale;
            // Shrinks to 85 percent for 0.15 s, then restores. For example, 1.2 drops to 1.02.
            Scale *= 0.85f;
            yield return new WaitForSeconds(0.15f);
            Scale = originalScale;
        }

        /// <summary>
        /// Changes the color of the balloon.
        /// </summary>
        /// <returns>The colors.</returns>
        /// <param name="color">Color.</param>
        /// <param name="time">Time.</param>
        public IEnumerator ChangeColors(Color color, float time)
        {
            Color orginalColor = Color;
            Color = color;
            yield return new WaitForSeconds(time);
            Color = orginalColor;
        }


        public void ChangeColors(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// Sets the balloon's scale.
        /// </summary>
        /// <param name="value">Value.</param>
        private void SetScale(float value)
        {
            // The stub offset grows and shrinks in proportion to the balloon.
            stubDistance = originalStubDistance * value;
            transform.localScale = originalScale * value;
            _scale = value;
        }
    }

}
