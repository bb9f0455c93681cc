using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;
using UnityEngine.Audio;

namespace QuateVia.sound
{
	/// <summary>
	/// Plays clips on channels (AudioSources on its object): a queue of sounds played one after another, calling
	/// their listeners when each starts and ends, and independent sounds beside the queue.
	/// </summary>
	public class BaseSoundEngine : MonoBehaviour
	{
		public AudioMixerGroup defaultAudioMixerGroup;

		/// <summary>Volume of all the engine's sounds.</summary>
		protected float volume = 1f;
		protected readonly List<AudioChannel> channels = new List<AudioChannel>();

		private readonly Dictionary<AudioChannel, PlayingSound> channelSounds = new Dictionary<AudioChannel, PlayingSound>();
		private readonly List<QueuedSound> queue = new List<QueuedSound>();
		/// <summary>
		/// Kept parallel to queue, so every insert or remove must touch both lists at the same
		/// index.
		/// </summary>
		private readonly List<int> queuePriorities = new List<int>();

		private float mixerVolume = 1f;
		private float mixerTargetVolume = 1f;
		private float mixerVolumeSpeed;

		#region Loading

		/// <summary>
		/// Loads a sound by its resource path ("sound/stream1/kala$2.ogg"; the extension is optional). A bare name is
		/// looked up in the default sound folder. The clip is named by the given path.
		/// </summary>
		public static AudioClip LoadClip(string path)
		{
			string resourcePath = path;
			// "sound/stream1/kala$2.ogg" gives nameStart 14 and loads "sound/stream1/kala$2".
			// "click" has nameStart 0 and loads from the default folder.
			int nameStart = path.LastIndexOf('/') + 1;
			int extensionStart = path.LastIndexOf('.');
			// A dot in a folder name, or a name that starts with a dot, is not taken as an
			// extension.
			if (extensionStart > nameStart)
			{
				resourcePath = path.Substring(0, extensionStart);
			}
			if (nameStart == 0)
			{
				resourcePath = GameSettings.DefaultSoundFolder + "/" + resourcePath;
			}
			AudioClip clip = Resources.Load<AudioClip>(resourcePath);
			if (clip != null)
			{
				clip.name = path;
			}
			return clip;
		}

		public static AudioClip LoadClip(RandomSound sound)
		{
			return LoadClip(sound.GetRandomSoundName());
		}

		/// <summary>Loads the sounds that are found, in order.</summary>
		public static List<AudioClip> LoadClips(string[] paths)
		{
			List<AudioClip> clips = new List<AudioClip>();
			foreach (string path in paths)
			{
				AudioClip clip = LoadClip(path);
				if (clip != null)
				{
					clips.Add(clip);
				}
			}
			return clips;
		}

		/// <summary>Loads the sounds that are found, in order.</summary>
		public static List<AudioClip> LoadClips(IList<RandomSound> sounds)
		{
			List<AudioClip> clips = new List<AudioClip>();
			foreach (RandomSound sound in sounds)
			{
				AudioClip clip = LoadClip(sound);
				if (clip != null)
				{
					clips.Add(clip);
				}
			}
			return clips;
		}

		#endregion

		#region Queue

		/// <summary>
		/// Queues a clip to be played after the sounds queued before it (a higher priority goes before the waiting
		/// sounds of lower priority), waitTime seconds after the previous one has ended.
		/// </summary>
		public void QueueSound(AudioClip clip, SoundListener playedListener = null, SoundListener startedListener = null, float waitTime = 0, int priority = 0)
		{
			QueuedSound sound = new QueuedSound
			{
				clip = clip,
				playedListener = playedListener,
				startedListener = startedListener,
				timeBeforePlay = waitTime
			};
			int index = queue.Count;
			// Goes in front of the first waiting sound of strictly lower priority, so equal
			// priorities stay in order and a started head is never passed. Example: priorities
			// [started 0, 2, 1, 0] plus a new 1 puts it at index 3.
			for (int i = 0; i < queue.Count; i++)
			{
				if (!queue[i].started && queuePriorities[i] < priority)
				{
					index = i;
					break;
				}
			}
			queue.Insert(index, sound);
			queuePriorities.Insert(index, priority);
		}

		public void QueueSound(AudioClip clip, SoundListener playedListener, SoundListener startedListener, float delay)
		{
			QueueSound(clip, playedListener, startedListener, delay, 0);
		}

		/// <summary>
		/// Queues the clips one after another: startedListener is called when the first starts, playedListener when the
		/// last has ended (at once, with null, if there is nothing to play).
		/// </summary>
		public void QueueSounds(IList<AudioClip> clips, SoundListener playedListener, SoundListener startedListener = null, float waitTime = 0, float timeBetween = 0)
		{
			if (clips.Count == 0)
			{
				if (playedListener != null)
				{
					// There is no QueuedSound to pass here, so the listener gets null.
					playedListener(null);
				}
				return;
			}
			for (int i = 0; i < clips.Count; i++)
			{
				bool first = i == 0;
				bool last = i == clips.Count - 1;
				// Only the first clip waits waitTime; each later one waits timeBetween after the
				// previous one ends.
				QueueSound(clips[i], last ? playedListener : null, first ? startedListener : null, first ? waitTime : timeBetween, 0);
			}
		}

		public void LoadAndQueueSound(RandomSound sound, SoundListener playedListener = null, SoundListener startedListener = null, float waitTime = 0, int priority = 0)
		{
			QueueSound(LoadClip(sound), playedListener, startedListener, waitTime, priority);
		}

		public void LoadAndQueueSounds(IList<RandomSound> sounds, SoundListener playedListener = null, SoundListener startedListener = null, float waitTime = 0, float timeBetween = 0)
		{
			QueueSounds(LoadClips(sounds), playedListener, startedListener, waitTime, timeBetween);
		}

		/// <summary>A sound is queued or playing.</summary>
		public bool HasQueuedSounds()
		{
			return queue.Count > 0;
		}

		/// <summary>Removes the queued sounds that have not started; the playing one goes on.</summary>
		public void ClearQueue(bool callListeners)
		{
			List<QueuedSound> cleared = new List<QueuedSound>();
			// Going backwards keeps RemoveAt from shifting unvisited items, and Insert(0) keeps
			// cleared in queue order.
			for (int i = queue.Count - 1; i >= 0; i--)
			{
				if (!queue[i].started)
				{
					cleared.Insert(0, queue[i]);
					queue.RemoveAt(i);
					queuePriorities.RemoveAt(i);
				}
			}
			if (callListeners)
			{
				CallPlayedListeners(cleared);
			}
		}

		#endregion

		/// <summary>A sound is queued, playing or paused.</summary>
		public bool IsPlaying()
		{
			if (queue.Count > 0)
			{
				return true;
			}
			foreach (AudioChannel channel in channels)
			{
				if (channel.source.isPlaying || channel.Paused)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Stops every sound and empties the queue; callListeners calls the played listeners of the queued sounds.</summary>
		public void StopAllSounds(bool callListeners)
		{
			foreach (AudioChannel channel in channels)
			{
				channel.source.Stop();
				channel.Paused = false;
			}
			// The copy is taken before clearing, and listeners run only after the queue is empty,
			// so a listener that queues new sounds keeps them.
			List<QueuedSound> stopped = new List<QueuedSound>(queue);
			queue.Clear();
			queuePriorities.Clear();
			if (callListeners)
			{
				CallPlayedListeners(stopped);
			}
		}

		/// <summary>Plays a clip at once, beside the queue.</summary>
		public PlayingSound PlayIndependent(AudioClip clip, float volume, float pitch)
		{
			return PlayClip(clip, new AudioParameters(volume, pitch));
		}

		/// <summary>Fades the volume of all the engine's sounds to the given level in the given seconds.</summary>
		public void TransitionAudioMixerVolume(float targetVolume, float time)
		{
			mixerTargetVolume = targetVolume;
			// Zero or negative time jumps at once, which also avoids dividing by zero.
			if (time <= 0)
			{
				mixerVolume = targetVolume;
				ApplyVolumes();
			}
			else
			{
				// The rate is fixed per call: fading 1 to 0.25 over 2 s moves 0.375 per second.
				mixerVolumeSpeed = Mathf.Abs(targetVolume - mixerVolume) / time;
			}
		}

		/// <summary>Makes the group of the named mixer (a Resources asset) the engine's output group.</summary>
		public void SetAudioMixerGroup(string mixerName, string groupName)
		{
			AudioMixer mixer = Resources.Load<AudioMixer>(mixerName);
			AudioMixerGroup[] groups = mixer != null ? mixer.FindMatchingGroups(groupName) : null;
			defaultAudioMixerGroup = groups != null && groups.Length > 0 ? groups[0] : null;
		}

		protected virtual void Update()
		{
			if (mixerVolume != mixerTargetVolume)
			{
				// MoveTowards lands exactly on the target, so the inequality above stops being
				// true.
				mixerVolume = Mathf.MoveTowards(mixerVolume, mixerTargetVolume, mixerVolumeSpeed * Time.deltaTime);
				ApplyVolumes();
			}

			// Only the queue head plays. It is removed once its sound is stopped, ended or its
			// channel given away.
			if (queue.Count > 0 && queue[0].started && queue[0].playingSound.Finished)
			{
				QueuedSound played = queue[0];
				queue.RemoveAt(0);
				queuePriorities.RemoveAt(0);
				if (played.playedListener != null)
				{
					played.playedListener(played);
				}
			}

			// The wait counts down only while at the head, so it starts once the previous sound is
			// removed, possibly in the same frame.
			if (queue.Count > 0 && !queue[0].started)
			{
				QueuedSound next = queue[0];
				next.timeBeforePlay -= Time.deltaTime;
				if (next.timeBeforePlay <= 0)
				{
					next.started = true;
					// Queued sounds always play at sound volume 1, scaled only by the engine and
					// mixer factors.
					next.playingSound = PlayClip(next.clip, new AudioParameters(1f));
					if (next.startedListener != null)
					{
						next.startedListener(next);
					}
				}
			}
		}

		protected PlayingSound PlayClip(AudioClip clip, AudioParameters parameters)
		{
			AudioChannel channel = GetFreeChannel();
			channel.parameters = parameters;
			channel.Paused = false;
			channel.source.clip = clip;
			// The group is read at play time, so SetAudioMixerGroup affects only sounds started
			// afterwards.
			channel.source.outputAudioMixerGroup = defaultAudioMixerGroup;
			channel.source.loop = parameters.Looping;
			channel.source.pitch = parameters.FreqFactor;
			ApplyVolume(channel);
			channel.source.Play();
			PlayingSound sound = new PlayingSound(this, channel);
			channelSounds[channel] = sound;
			return sound;
		}

		private AudioChannel GetFreeChannel()
		{
			foreach (AudioChannel channel in channels)
			{
				// A paused channel is not free, so its sound can still be resumed.
				if (!channel.source.isPlaying && !channel.Paused)
				{
					PlayingSound previous;
					if (channelSounds.TryGetValue(channel, out previous))
					{
						// The old handle loses the channel, so it can no longer control the new
						// sound.
						previous.Release();
					}
					return channel;
				}
			}
			// Channels are added whenever all are busy; none are ever removed.
			AudioChannel added = new AudioChannel(gameObject.AddComponent<AudioSource>());
			channels.Add(added);
			return added;
		}

		internal void ApplyVolume(AudioChannel channel)
		{
			// Example: sound 0.8 × engine 0.5 × mixer fade 0.5 = 0.2.
			channel.source.volume = channel.parameters.Volume * volume * mixerVolume;
		}

		protected void ApplyVolumes()
		{
			foreach (AudioChannel channel in channels)
			{
				ApplyVolume(channel);
			}
		}

		private static void CallPlayedListeners(List<QueuedSound> sounds)
		{
			foreach (QueuedSound sound in sounds)
			{
				if (sound.playedListener != null)
				{
					sound.playedListener(sound);
				}
			}
		}
	}
}
