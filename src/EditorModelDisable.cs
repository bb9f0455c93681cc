/*
 * Destroys the GameObject this component is attached to as soon as Awake runs.
 */
using UnityEngine;

public class EditorModelDisable : MonoBehaviour {

	void Awake () {
        Destroy(gameObject);
    }
    
}
