/*
 * Plays the attached Animation's clip if it won't start by itself, then destroys the object once
 * the clip's length has elapsed.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Animation))]
public class DestroyAfterAnimationEnds : MonoBehaviour
{
	void Start()
    {
        // Check for required settings
        if (GetComponent<Animation>().clip == null)
        {
            throw new Exception("Animation clip is required for component " + this);
        }

        // With playAutomatically on, the clip already starts, so Play is only needed otherwise.
        if (!GetComponent<Animation>().playAutomatically)
        {
            GetComponent<Animation>().Play();
        }

        // destroy self
        Destroy(gameObject, GetComponent<Animation>().clip.length);
    }

    
}
