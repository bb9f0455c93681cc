/*
 * Plain record for a clip waiting to play, with its remaining delay, listeners and playing state.
 */
using UnityEngine;

namespace QuateVia.sound
{	
	public class QueuedSound {
		public double timeBeforePlay;
		public AudioClip clip;
		public SoundListener startedListener;
		public bool started;
		public SoundListener playedListener;
		public PlayingSound playingSound;
	}
}
