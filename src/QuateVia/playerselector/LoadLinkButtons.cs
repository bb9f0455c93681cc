using UnityEngine;

namespace QuateVia.playerselector
{
    public class LoadLinkButtons : MonoBehaviour
    {
        private void Awake()
        {
            // An optional prefab; if it is not in Resources, nothing is added.
            GameObject newTypePrefab = Resources.Load("LinkButtons") as GameObject;

            if (newTypePrefab != null)
            {
                GameObject instance = Instantiate(newTypePrefab);
                instance.transform.SetParent(transform, false); // WARNING: We have to set as false, otherwise the scene will be pushed off the screen
            }
        }
    }
}
