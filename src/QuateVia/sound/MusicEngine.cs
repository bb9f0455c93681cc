using QuateVia.files;
using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// Plays the background music (the clip of the AudioSource beside it) at the music volume of the local settings,
	/// while music is enabled there and the music is not paused.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class MusicEngine : MonoBehaviour
	{
		private static MusicEngine instance;

		private AudioSource source;
		private bool paused;

		public static MusicEngine Instance
		{
			get
			{
				if (instance == null)
				{
					// AddComponent runs Awake at once, which sets instance. RequireComponent also
					// adds the AudioSource, which has no clip here.
					GameObject engineObject = new GameObject("MusicEngine");
					DontDestroyOnLoad(engineObject);
					instance = engineObject.AddComponent<MusicEngine>();
				}
				return instance;
			}
		}

		private void Awake()
		{
			// A copy placed in a later scene destroys itself so the persistent engine keeps
			// playing.
			if (instance != null && instance != this)
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			source = GetComponent<AudioSource>();
			source.loop = true;
			LoadMusicVolume();
		}

		private void Start()
		{
			// Runs after Awake so the settings decide whether the music starts.
			MusicToggled();
		}

		public void PauseMusic(bool pause)
		{
			paused = pause;
			MusicToggled();
		}

		public void LoadMusicVolume()
		{
			source.volume = LocalSettingsManager.Instance.MusicVolume;
		}

		/// <summary>Starts (or resumes) the music if it is enabled and not paused, otherwise pauses it.</summary>
		public void MusicToggled()
		{
			if (LocalSettingsManager.Instance.MusicEnabled && !paused)
			{
				if (!source.isPlaying)
				{
					// The time is saved and restored so the music goes on where it was paused.
					float time = source.time;
					source.Play();
					source.time = time;
				}
			}
			else if (source.isPlaying)
			{
				source.Pause();
			}
		}
	}
}
