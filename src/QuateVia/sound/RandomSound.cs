using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// A sound that has several recordings (sound paths); each time it is played one of them is picked at random.
	/// </summary>
	public class RandomSound
	{
		private readonly string[] soundNames;

		public RandomSound(string[] soundNames)
		{
			this.soundNames = soundNames;
		}

		public RandomSound(string soundName) : this(new string[] { soundName })
		{
		}

		internal string GetRandomSoundName()
		{
			// The upper bound is exclusive, so any recording can be picked; an empty array throws.
			return soundNames[Random.Range(0, soundNames.Length)];
		}
	}
}
