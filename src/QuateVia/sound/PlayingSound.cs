namespace QuateVia.sound
{
	/// <summary>
	/// A handle to a sound that a sound engine has started on one of its channels.
	/// </summary>
	public class PlayingSound
	{
		private readonly BaseSoundEngine engine;
		/// <summary>
		/// Set to null by Release. Every member checks for that, so a stale handle reads 0 or false
		/// and ignores sets.
		/// </summary>
		private AudioChannel channel;

		internal PlayingSound(BaseSoundEngine engine, AudioChannel channel)
		{
			this.engine = engine;
			this.channel = channel;
		}

		public bool isPlaying
		{
			get { return channel != null && channel.source.isPlaying; }
		}

		/// <summary>Seconds played of the clip.</summary>
		public float position
		{
			get { return channel != null ? channel.source.time : 0f; }
		}

		public float volume
		{
			get { return channel != null ? channel.parameters.Volume : 0f; }
			set
			{
				if (channel != null)
				{
					channel.parameters.Volume = value;
					// Goes through the engine so the engine and mixer factors stay applied.
					engine.ApplyVolume(channel);
				}
			}
		}

		public float pitch
		{
			get { return channel != null ? channel.parameters.FreqFactor : 0f; }
			set
			{
				if (channel != null)
				{
					channel.parameters.FreqFactor = value;
					channel.source.pitch = value;
				}
			}
		}

		public void Stop()
		{
			if (channel != null)
			{
				channel.source.Stop();
				channel.Paused = false;
			}
		}

		/// <summary>Neither playing nor paused: the sound is over (or its channel went to another sound).</summary>
		internal bool Finished
		{
			// A paused sound counts as not finished, so a paused queue head stays in the queue.
			get { return channel == null || !(channel.source.isPlaying || channel.Paused); }
		}

		/// <summary>The engine gives the channel to another sound.</summary>
		internal void Release()
		{
			channel = null;
		}
	}
}
