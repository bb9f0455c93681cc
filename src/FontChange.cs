/*
 * Each call applies the next font set to every text and then moves on, wrapping back to the first
 * set after the last.
 */
using TMPro;
using UnityEngine;

public class FontChange : MonoBehaviour
{
    [System.Serializable]
    public class TMProHolder
    {
        public TMP_FontAsset font;
        public Material material;
    }

    public TextMeshPro[] texts;
    public TMProHolder[] fonts;
    
    int index;

    public void ChangeFont()
    {
        foreach (var text in texts)
        {
            var set = fonts[index];
            text.font = set.font;
            
            if (set.material != null)
            {
                // The material set in the holder takes priority; otherwise the font asset's own
                // material is used if it has one.
                text.fontMaterial = set.material;
            }
            else if (set.font.material != null)
            {
                text.fontMaterial = set.font.material;
            }
        }

        // Advances once per call, not once per text: with three sets the calls apply 0, 1, 2, 0.
        index++;
        if (index >= fonts.Length)
            index = 0;
    }
}
