/*
 * Displays one letter tile in the learned-letters screen and plays the letter's sound when
 * clicked. It reports each click back to the owning LearnedLettersScreen. The screen drives the
 * tile's look through calls such as Highlight, MarkAsKnown, SetDistractorMode and
 * MarkAsProblematic. These calls only set target values. Update then eases the scale, background
 * colour and known-highlight alpha toward those targets each frame.
 */
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.sound;
using UnityEngine.UI;

namespace QuateVia.Modules {

    /// <summary>
    /// Single letter within list
    /// </summary>
    public class LearnedLetter : MonoBehaviour {

        public TrialItem item;

        /// <summary>
        /// Captured in Start. All scaling multiplies this base, so the tile's authored scale is
        /// preserved.
        /// </summary>
        Vector3 originalScale;

        LearnedLettersScreen module;

        public Image background;

        public Image knownHighlight;

        public GameObject warningSign;

        private float targetScale = 1;

        private float currentScale = 1;

        /// <summary>
        /// Lerp rate per second for scale and colours. At 60 fps each frame moves about 4/60 of the
        /// remaining gap.
        /// </summary>
        private float ChangeSpeed = 4;

        public Color targetColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public Color highlightedColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        private float highlightAlpha = 1f;
        public static Color highlightedKnownColorStatic = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        public static Color highlightedColorStatic = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        public static Color normalColor = new Color(0.8f, 0.8f, 0.8f, 0.9f);
        public static Color warningColor = new Color(1f, 0.2f, 0.2f, 1f);

        // Use this for initialization
        void Start() {
            originalScale = transform.localScale;
        }

        // Update is called once per frame
        void Update() {
            // Scale updates stop once within 0.01 of the target, which avoids endless tiny
            // rewrites of the transform.
            if (Mathf.Abs(targetScale - currentScale) > 0.01f)
            {
                currentScale = Mathf.Lerp(currentScale, targetScale, Time.deltaTime * ChangeSpeed);
                transform.localScale = originalScale * currentScale;                
            }

            background.color = Color.Lerp(background.color, targetColor, Time.deltaTime * ChangeSpeed);

            // Only the alpha of the known highlight is eased. Its RGB stays as authored.
            if (knownHighlight.gameObject.activeInHierarchy)
            {
                Color newKnownHighlightColor = knownHighlight.color;
                newKnownHighlightColor.a = highlightAlpha;
                knownHighlight.color = Color.Lerp(knownHighlight.color, newKnownHighlightColor, Time.deltaTime * ChangeSpeed);
            }
           
        }

        /// <summary>
        /// Uses the letter both as the item's text and its sound key, with sounds loaded from
        /// soundFolder immediately. Must run before PlaySound, which uses both the item and the
        /// module.
        /// </summary>
        internal void init(string letter, string soundFolder, LearnedLettersScreen module)
        {
            item = new TrialItem(letter, letter, null);
            item.SoundFolder = soundFolder;
            item.InitItemSound(loadImmediatelly: true);
            this.module = module;
        }

        /// <summary>
        /// When choice is clicked
        /// </summary>
        public void PlaySound()
        {
            SoundEngine.Instance.LoadAndPlay(item.FirstItemSound, 1);
            module.LetterClicked(this);
        }
    
        public void ReturnToNormal()
        {
            targetScale = 1;
            transform.localScale = originalScale;
            highlightAlpha = 1;
        }

        /// <summary>
        /// Enlarges the tile by 20% and tints it with the known-letter colour.
        /// </summary>
        public void Highlight()
        {
            targetScale = 1.2f;
            targetColor = highlightedKnownColorStatic;
            highlightAlpha = 1f;
        }

        /// <summary>
        /// This sets the gridSquare to icndidate new distractor
        /// </summary>
        internal void SetDistractorMode( float RedColorStrength)
        {
            targetColor = Color.Lerp(normalColor, warningColor, RedColorStrength);
            highlightAlpha = 0.2f;
        }

        /// <summary>
        /// Returns to whichever highlighted colour MarkAsKnown last chose.
        /// </summary>
        internal void ResumeDistractor()
        {
            targetColor = highlightedColor;
            highlightAlpha = 1f;
        }

        /// <summary>
        /// Picks the colour that ResumeDistractor later returns to, as well as the current target.
        /// </summary>
        internal void MarkAsKnown(bool value)
        {
            knownHighlight.gameObject.SetActive(value);

            if (value)
            {
                highlightedColor = highlightedKnownColorStatic;
            }
            else
            {
                highlightedColor = highlightedColorStatic;
            }

            targetColor = highlightedColor;
        }

        internal void MarkAsProblematic(float amount)
        {
            // Values below 0.1 hide the sign. Otherwise its size is (amount + 0.3) * 0.8, so 0.1
            // gives 0.32 and 1.0 gives 1.04.
            if (amount < 0.1f)
            {
                warningSign.SetActive(false);
                warningSign.transform.localScale = new Vector3(0,0,0);
            }
            else
            {
                warningSign.SetActive(true);
                float warningSize = (amount + 0.3f)  * 0.8f;
                warningSign.transform.localScale = new Vector3(warningSize, warningSize, warningSize);
            }
        }
    }
}
