/*
 * Lets UI raycasts hit this text only inside a shown line's box. Each box runs from the first
 * character's left edge to the last character's right edge, and from the line's descender to its
 * ascender. The box is compared with the click point in world space.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {
    TextMeshProUGUI tmpText;

    void Awake() {
        tmpText = GetComponent<TextMeshProUGUI>();
    }

    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) {
        TMP_TextInfo textInfo = tmpText.textInfo;
        for (int i = 0; i < textInfo.lineCount; i++) {
            TMP_LineInfo lineInfo = textInfo.lineInfo[i];
            // Skipped lines are those holding only a newline and those past maxVisibleLines. In
            // page overflow mode, lines on a page other than pageToDisplay are also skipped; that
            // setting counts from 1, while pageNumber counts from 0.
            if (!(lineInfo.characterCount == 1 && textInfo.characterInfo[lineInfo.firstCharacterIndex].character == '\n'
                || i > tmpText.maxVisibleLines
                || tmpText.OverflowMode == TextOverflowModes.Page && textInfo.characterInfo[lineInfo.firstCharacterIndex].pageNumber + 1 != tmpText.pageToDisplay))
            {
                float maxHeight = lineInfo.ascender;
                float minHeight = lineInfo.descender;
                Vector3 pos1 = tmpText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.firstCharacterIndex].bottomLeft.x, minHeight, 0));
                Vector3 pos2 = tmpText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.lastCharacterIndex].topRight.x, maxHeight, 0));

                Vector3 clickPosition = eventCamera != null ? eventCamera.ScreenToWorldPoint(screenPoint) : Camera.main.ScreenToWorldPoint(screenPoint);
                if (clickPosition.x >= pos1.x && clickPosition.x <= pos2.x &&
                    clickPosition.y >= pos1.y && clickPosition.y <= pos2.y)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
