/*
 * Whenever the Animation is idle, it queues one random clip from animationsToPlay, preceded half
 * the time by every eat clip in order.
 */
using UnityEngine;

public class HorseAnimations : MonoBehaviour {

	public string[] animationsToPlay;
	public string[] eatAnimations;
	
	// Use this for initialization
	void Start () {
	
	}
	
	void Update () {
		if (!this.GetComponent<Animation>().isPlaying) {
			// Integer Random.Range(0, 2) returns 0 or 1, giving the eat sequence a one-in-two
			// chance.
			if (eatAnimations != null && eatAnimations.Length > 0 && Random.Range (0, 2) == 0) {
				foreach (string e in eatAnimations) {
					this.GetComponent<Animation>().PlayQueued(e);
				}
			}
			this.GetComponent<Animation>().PlayQueued(animationsToPlay [Random.Range(0, animationsToPlay.Length)]);
		}
	}
}
