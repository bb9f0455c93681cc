using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.sound
{
	/// <summary>
	/// A volume (0 = silent, 1 = full) shown and changed with the slider on this object or under it.
	/// </summary>
	public class SoundVolumeSlider : MonoBehaviour
	{
		private Slider slider;

		private Slider Slider
		{
			get
			{
				// Found lazily, including in inactive children, so volume works before Awake or
				// while hidden.
				if (slider == null)
					slider = GetComponentInChildren<Slider>(true);
				return slider;
			}
		}

		public float volume
		{
			// Normalized against the slider's own min and max.
			get { return Slider.normalizedValue; }
			set { Slider.normalizedValue = value; }
		}
	}
}
