using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// Follows the amplitude (RMS of the clip's samples at the play position, times the volume) of the loudest
	/// sound playing on the AudioSources of its object, and reports each change.
	/// </summary>
	public class AmplitudeMonitor : MonoBehaviour
	{
		private const int sampleWindow = 1024;

		public delegate void AmplitudeListener(float previous, float current);

		public event AmplitudeListener AmplitudeChangedListener;

		private readonly float[] samples = new float[sampleWindow];
		private float amplitude;

		void Update()
		{
			float current = 0f;
			foreach (AudioSource source in GetComponents<AudioSource>())
			{
				if (source.isPlaying)
				{
					current = Mathf.Max(current, SampleAmplitude(source));
				}
			}

			// Listeners fire only on a change; no playing source gives 0.
			if (current != amplitude)
			{
				float previous = amplitude;
				amplitude = current;
				if (AmplitudeChangedListener != null)
				{
					AmplitudeChangedListener(previous, current);
				}
			}
		}

		float SampleAmplitude(AudioSource source)
		{
			AudioClip clip = source.clip;
			// Converts seconds to a sample offset (1.5 s at 44100 Hz reads from sample 66150) and
			// fills the whole window from there.
			clip.GetData(samples, (int)(source.time * clip.frequency));
			float sum = 0f;
			for (int i = 0; i < samples.Length; i++)
			{
				sum += samples[i] * samples[i];
			}
			return Mathf.Sqrt(sum / samples.Length) * source.volume;
		}
	}
}
