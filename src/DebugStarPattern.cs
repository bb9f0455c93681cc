/*
 * Debug shortcut: pressing the key, with the modifier held unless it is None, loads the given
 * pattern file into the star pattern and raises Progress by StarsLeft − 1, but not while stars are
 * animating.
 */
using UnityEngine;

public class DebugStarPattern : MonoBehaviour {
    [SerializeField]
    StarPattern pattern;
    [SerializeField]
    TextAsset patternFile;
    [SerializeField]
    KeyCode keyModifier = KeyCode.AltGr;
    [SerializeField]
    KeyCode key = KeyCode.H;

    void Update() {
        if (Input.GetKeyDown(key)) {
            if (keyModifier == KeyCode.None || Input.GetKey(keyModifier)) {
                if (!pattern.IsAnimating) {
                    pattern.PatternId = patternFile.name;
                    pattern.Progress += pattern.StarsLeft - 1;
                }
            }
        }
    }
}
