using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Loads title logo using Resources. note that the instance is saved as a resource
    /// </summary>
    public class LoadTitleLogo : MonoBehaviour
    {
        public bool replaceImage;

        void Awake()
        {
            GameObject newTypePrefab = Resources.Load("TitleSprite") as GameObject;

            if (newTypePrefab != null)
            {
                GameObject instance = Instantiate(newTypePrefab);

                // Without replaceImage the whole prefab is added as a child.
                if (!replaceImage)
                {
                    instance.transform.SetParent(transform, false); // WARNING: We have to set as false, otherwise the scene will be pushed off the screen
                }
                else
                {
                    // Otherwise only the sprite is copied onto this object's Image, which must
                    // exist along with an Image in the prefab. The instance is then destroyed
                    // straight away.
                    GetComponent<Image>().sprite = instance.GetComponentInChildren<Image>().sprite;
                    DestroyImmediate(instance);
                }
            }
            else
            {
                Debug.Log("TitleSprite not found?!");
            }
        }
    }
}
