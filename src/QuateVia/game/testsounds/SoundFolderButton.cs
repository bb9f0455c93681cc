/*
 * A folder entry: pressing it asks the SoundTest module found by GameModule.FindModule to show
 * this folder's sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;

namespace QuateVia.game.testsounds
{
	public class SoundFolderButton : MonoBehaviour
	{

		public Text text;
		public string folder { get; set; }

		public void SelectLetter()
		{
			GameModule.FindModule<SoundTest>().SelectFolder(this);
		}
	}
}
