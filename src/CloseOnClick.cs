/*
 * Destroys the GameObject passed in, as a UI event target.
 */
using UnityEngine;

public class CloseOnClick: MonoBehaviour {
    public void DestroyOnClick( GameObject obj ){
        Destroy(obj);
    }
}
