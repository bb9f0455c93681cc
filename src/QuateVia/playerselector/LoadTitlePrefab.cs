/*
 * On Awake, places the game's title. Outside the menus it creates the TitlePrefab resource and
 * points all of its canvases at the GUI camera. In the menus, or if that prefab is missing, it
 * uses the TitleSprite resource instead: it either places the sprite under this object or copies
 * its sprite into this object's Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class LoadTitlePrefab : MonoBehaviour
    {

        public bool replaceImage;

        void Awake()
        {

            GameObject titlePrefab = null;

            if (!MenuManager.Instance.InMenus())
            {
                titlePrefab = Resources.Load("TitlePrefab") as GameObject;
            }
            // In the menus titlePrefab stays null, so the sprite branch below runs.
            if (titlePrefab != null)
            {
                GameObject title = Object.Instantiate(titlePrefab) as GameObject;


                Camera cam = Game.GetGUICamera();

                var canvases = title.GetComponentsInChildren<Canvas>();
                for (int i = 0; i < canvases.Length; i++)
                {
                    canvases[i].worldCamera = cam;
                }

            }
            else
            {
                titlePrefab = Resources. Load("TitleSprite") as GameObject;
                if (titlePrefab != null)
                {
                    GameObject title = Object.Instantiate(titlePrefab) as GameObject;

                    if (!replaceImage)
                    {
                        // Passing false keeps the sprite's local position and scale relative to
                        // its new parent.
                        title.transform.SetParent(transform, false);
                    }
                    else
                    {
                        // Both this object and the instance need an Image. The instance is
                        // destroyed once its sprite has been copied.
                        GetComponent<Image>().sprite = title.GetComponentInChildren<Image>().sprite;
                        DestroyImmediate(title);
                    }
                }
                else
                {
                    Debug.Log("TitleSprite not found?!");
                }
            }
        }
    }

}
