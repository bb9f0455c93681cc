/*
 * Value-type bundle of playback settings for one sound. The setters clamp Volume to 0..1 and Pan
 * to -1..1, and keep Delay and StartPosition at 0 or above, so setting Volume to 1.5 stores 1.
 */
using System;
using UnityEngine;

namespace QuateVia.sound {
	public struct AudioParameters
	{
		private bool looping;
		private float freqFactor;
		private float volume;
		private float pan;
		private int delay;
		private long startPosition;
		private float targetVolume;

		private bool independent;

		/// <summary>
		/// Fields are assigned directly here, so a volume passed to the constructor is not clamped.
		/// </summary>
		public AudioParameters(float vol, float pitch = 1.0f)
		{
			this.volume = vol;
			this.freqFactor = pitch;
			this.startPosition = 0;
			this.pan = 0;
			this.delay = 0;
			this.looping = false;
			this.independent = false;
			this.targetVolume = 0;
		}
		
		public bool Looping {
			get { return looping; }
			set { looping = value; }
		}
		
		public float FreqFactor {
			get { return freqFactor; }
			set { freqFactor = value; }
		}
		
		public float Volume {
			get { return volume; }
			set { volume = Mathf.Clamp(value, 0f, 1f); }
		}
		
		public float Pan {
			get { return pan; }
			set { pan = Mathf.Clamp(value, -1.0f, 1.0f); }
		}
		
		public int Delay {
			get { return delay; }
			set { delay = Math.Max(value, 0); }
		}
		
		public long StartPosition {
			get { return startPosition; }
			set { startPosition = Math.Max(value, 0); }
		}
		
		public float TargetVolume {
			get { return targetVolume; }
			set { targetVolume = value; }
		}
		
		public bool Independent {
			get { return independent; }
			set { independent = value; }
		}
		
		/// <summary>
		/// Copies volume, pitch, delay, looping, pan and start position; target volume and the
		/// independence flag come back as 0 and false.
		/// </summary>
		public AudioParameters clone() {
			return new AudioParameters(this.volume, this.FreqFactor) {
				delay = delay,
				Looping = Looping,
				Pan = Pan,
				startPosition = startPosition
			};
		}
	}
}
