using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// A set of clips of which one, picked at random, is played.
	/// </summary>
	public class SoundSet : ScriptableObject
	{
		/// <summary>
		/// Should hold at least one clip for SoundEngine.Play to pick from.
		/// </summary>
		public AudioClip[] sounds;
	}
}
