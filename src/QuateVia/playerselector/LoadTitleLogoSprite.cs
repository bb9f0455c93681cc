using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Loads title logo as a single sprite. Note that the resource needs to have "Override for Android, PC..." setting enabled in import settings!
    /// </summary>
    public class LoadTitleLogoSprite : MonoBehaviour
    {
        public bool replaceImage;

        public string filename = "logo_wide";

        void Awake()
        {
            Sprite sprite = Resources.Load<Sprite>(filename);

            // A missing sprite only logs, so the Image keeps whatever sprite it already had.
            if (sprite != null)
            {
                // Assumes an Image component on this same GameObject.
                GetComponent<Image>().sprite = sprite;
            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }
        }
    }
}
