using UnityEngine;

public class StarField : MonoBehaviour {
    public ParticleSystem _particleSystem;

    // Use this for initialization
    void Start () {
        // _particleSystem must be assigned in the inspector before Start.
        _particleSystem.Play ();
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
