using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace QuateVia.ingame
{
    public class ItemTextResizer
    {
        /// <summary>
        /// Same as NormalizeTextSize(...), but accepts a list of BaseTrialObjects.
        /// </summary>
        /// <see cref="NormalizeTextSize(IList{TMP_Text})"/>
        internal static void NormalizeTextSize<T>(IList<T> textObjects) where T : MonoBehaviour
        {
            List<TMP_Text> textsToNormalize = new List<TMP_Text>();
            for (int i = 0; i < textObjects.Count; i++)
            {
                var textObject = textObjects[i];
                var textObj = textObject.gameObject;
                var textComp = textObj.GetComponentInChildrenRecursive<TMP_Text>();
                if (textComp != null)
                {
                    textsToNormalize.Add(textComp);
                }
            }
            NormalizeTextSize(textsToNormalize);
        }

        /// <summary>
        /// Takes a list of text component and resizes them so that the resized text would 1) fit into the text component's box 
        /// and 2) would use the same font size as the other texts in the list. Useful if you have letter/symbol cards and 
        /// don't want the texts to visually look strange (i.e "OO" looks much smaller than "WW").
        /// </summary>
        internal static void NormalizeTextSize(IList<TMP_Text> texts)
        {
            if (texts == null)
            {
                throw new ArgumentNullException("texts must not be null");
            }

            if (texts.Count == 0)
            {
                return;
            }

            float maxWidth = 0;
            float fontSizeToUse = 0;
            int maxCharacterCount = 0;
            TMP_Text widestTextComp = null;

            for (int i = 0; i < texts.Count; i++)
            {
                var text = texts[i];

                // Measuring pass: the text is hidden and set to its minimum size, so every
                // preferred width is compared at one size.
                text.renderMode = TextRenderFlags.DontRender;
                text.enableAutoSizing = false;

                text.fontSize = text.fontSizeMin;

                var preferredValues = text.GetPreferredValues();
                float width = preferredValues.x;
                // At a common size the widest text needs the smallest font. The size it fits at
                // also fits all the others.
                if (width > maxWidth)
                {
                    maxWidth = width;
                    widestTextComp = text;
                }

                // The longest text by character count picks the scale weight below.
                if (text.textInfo.characterCount > maxCharacterCount)
                {
                    maxCharacterCount = text.textInfo.characterCount;
                }
            }

            // This is reached when every preferred width is 0, such as when all texts are empty.
            if (widestTextComp == null)
            {
                Debug.LogError("Didn't find largest text!");
                return;
            }

            widestTextComp.enableAutoSizing = true;
            widestTextComp.renderMode = TextRenderFlags.DontRender;

            // By default ForceMeshUpdate skips inactive objects, so the object is activated just
            // long enough for autosizing to run.
            var originalActiveState = widestTextComp.gameObject.activeSelf;
            widestTextComp.gameObject.SetActive(true);
            widestTextComp.ForceMeshUpdate();
            widestTextComp.gameObject.SetActive(originalActiveState);
            // After the forced update, fontSize holds the auto-fitted size.
            fontSizeToUse = widestTextComp.fontSize;
            widestTextComp.enableAutoSizing = false;

            // For example, a fitted size of 40 with a 3-character maximum gives 0.8, so every text
            // is set to 32.
            float fontScaleWeight = GetFontWeight(maxCharacterCount);
            for (int i = 0; i < texts.Count; i++)
            {
                var text = texts[i];
                // Rendering is turned back on only in this loop.
                text.renderMode = TextRenderFlags.Render;
                text.fontSize = fontSizeToUse * fontScaleWeight;
            }
        }

        /// <summary>
        /// 0–1 characters give 1, 2 give 0.9, 3–4 give 0.8, and 5 or more give 0.9.
        /// </summary>
        private static float GetFontWeight(int maxLetters)
        {
            // Short symbol names actually require MORE scaling to be readable

            float scale = 1f;
            if (maxLetters >= 5)
            {
                scale = 0.9f;
            }
            else if (maxLetters >= 4)
            {
                scale = 0.8f;
            }
            else if (maxLetters >= 3)
            {
                scale = 0.8f;
            }
            else if (maxLetters >= 2)
            {
                scale = 0.9f;
            }
            return scale;
        }
    }
}
