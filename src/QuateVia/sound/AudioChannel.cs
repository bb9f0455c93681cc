/*
 * Pairs a Unity AudioSource with a paused flag and playback parameters defaulting to full volume
 * and normal pitch.
 */
using UnityEngine;

namespace QuateVia.sound {
	public class AudioChannel {
		public AudioSource source;
		private bool paused = false;
		public AudioParameters parameters = new AudioParameters(1f, 1f);

		public AudioChannel(AudioSource source) {
			this.source = source;
		}

		public bool Paused {
			get {return this.paused;}
			set { this.paused = value; }
		}
	}
}
