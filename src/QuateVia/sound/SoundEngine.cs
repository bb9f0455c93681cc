using QuateVia.files;
using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// The game's sound engine for effects and other sounds; it lives through module switches and plays at the
	/// effects volume of the local settings.
	/// </summary>
	public class SoundEngine : BaseSoundEngine
	{
		private const string ClickEffectPath = "sound/effects/click";

		private static SoundEngine instance;

		public static SoundEngine Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject engineObject = new GameObject("SoundEngine");
					DontDestroyOnLoad(engineObject);
					instance = engineObject.AddComponent<SoundEngine>();
				}
				return instance;
			}
		}

		private void Awake()
		{
			// A copy placed in a later scene destroys itself, so the persistent engine and its
			// channels stay.
			if (instance != null && instance != this)
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			LoadEffectsVolume();
		}

		public PlayingSound Play(AudioClip clip, float volume = 1, float pitch = 1)
		{
			return PlayIndependent(clip, volume, pitch);
		}

		/// <summary>Plays one of the set's clips, picked at random.</summary>
		public PlayingSound Play(SoundSet soundSet, float volume, float pitch)
		{
			// The upper bound is exclusive, so every clip can be picked; sounds must not be empty.
			return Play(soundSet.sounds[Random.Range(0, soundSet.sounds.Length)], volume, pitch);
		}

		public PlayingSound PlayLoop(AudioClip clip, float volume, float pitch = 1)
		{
			AudioParameters parameters = new AudioParameters(volume, pitch);
			parameters.Looping = true;
			return PlayClip(clip, parameters);
		}

		public PlayingSound LoadAndPlay(string asset, float volume)
		{
			return Play(LoadClip(asset), volume);
		}

		public PlayingSound LoadAndPlay(RandomSound sound, float volume)
		{
			return Play(LoadClip(sound), volume);
		}

		public void PlayClickEffect()
		{
			Play(LoadClip(ClickEffectPath));
		}

		/// <summary>Pauses the playing sounds, or resumes the paused ones where they were.</summary>
		public void SetPaused(bool paused)
		{
			foreach (AudioChannel channel in channels)
			{
				// Only playing channels are marked, so idle ones stay free for new sounds.
				if (paused && channel.source.isPlaying)
				{
					channel.source.Pause();
					channel.Paused = true;
				}
				else if (!paused && channel.Paused)
				{
					// Play is followed by restoring the time so the sound resumes where it paused.
					float time = channel.source.time;
					channel.source.Play();
					channel.source.time = time;
					channel.Paused = false;
				}
			}
		}

		public void LoadEffectsVolume()
		{
			// Applied to every channel, so sounds already playing change volume too.
			volume = LocalSettingsManager.Instance.EffectsVolume;
			ApplyVolumes();
		}
	}
}
