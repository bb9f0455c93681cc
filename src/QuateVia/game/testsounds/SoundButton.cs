/*
 * A sound test entry: pressing it stops all sounds through SoundEngine, then loads and plays its
 * soundAsset path.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;

namespace QuateVia.game.testsounds
{
	public class SoundButton : MonoBehaviour
	{
		public Text text;
		public string soundAsset { get; set; }

		public void PlaySound()
		{
			SoundEngine.Instance.StopAllSounds (false);
			SoundEngine.Instance.LoadAndPlay (soundAsset, 1f);
		}
	}
}
