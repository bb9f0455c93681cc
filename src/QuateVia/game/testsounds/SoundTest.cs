/*
 * Builds a sound browser. At start, every sound path under the "sound" resource directory is
 * grouped by the folder between its first and last slash, and one button is created for each
 * folder in sorted order. The first folder is then shown. Choosing a folder highlights its button
 * and refills the sound panel from a pool of sound buttons, which are hidden and reused rather
 * than destroyed. Exiting returns to the player selector.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using QuateVia.playerselector;
using ICSharpCode.SharpZipLib.Zip;
using QuateVia;
using QuateVia.sound;

namespace QuateVia.game.testsounds
{
	public class SoundTest : GameModule
	{
		public GameObject SoundFolderButtonPrefab;
		public GameObject soundButtonPrefab;
		public RectTransform startingLettersPanel;
		public RectTransform soundButtonsPanel;

		public Color selectedFolderColor;

		SoundFolderButton selectedButton;

		List<SoundFolderButton> folderButtons = new List<SoundFolderButton>();
		List<SoundButton> soundButtons = new List<SoundButton>();

		List<string> folderNames = new List<string>();
		/// <summary>
		/// Folder keys compare case-insensitively, so folders that differ only in case share one
		/// list and one button, named after the first spelling seen.
		/// </summary>
		Dictionary<string, List<string>> soundsMap = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);

		void Start()
		{
			ListSoundFolders();
			// At least one sound must have been found, otherwise folderButtons is empty and this
			// index throws.
			SelectFolder(folderButtons[0]);
		}

		private void ListSoundFolders()
		{
			List<string> paths = ResourceList.Instance.ListSoundsInDirectory("sound", true, true);
			for (int i = 0; i < paths.Count; i++)
			{
				AddSound(paths[i]);
			}

			folderNames.Sort();
			for (int i = 0; i < folderNames.Count; i++)
			{
				AddFolderButton(folderNames[i]);
			}

			foreach (var item in soundsMap.Values)
			{
				item.Sort();
			}
		}

		private void AddFolderButton(string text)
		{
			GameObject obj = GameObject.Instantiate(SoundFolderButtonPrefab);
			var button = obj.GetComponent<SoundFolderButton>();
			button.folder = text;
			button.text.text = text;
			folderButtons.Add(button);
			button.transform.SetParent(startingLettersPanel, false);
		}

		/// <summary>
		/// Example: "sound/animals/cat" gives indexes 5 and 13 and the folder "animals";
		/// "sound/a/b/cat" gives "a/b"; a path with one slash or none goes into the empty-string
		/// folder.
		/// </summary>
		void AddSound(string soundAssetPath)
		{
			int firstFolderEnd = soundAssetPath.IndexOf('/');
			int lastFolderEnd = soundAssetPath.LastIndexOf('/');

			string subfolderName = string.Empty;
			if (lastFolderEnd > 0 && lastFolderEnd > firstFolderEnd)
			{
				subfolderName = soundAssetPath.Substring(firstFolderEnd + 1, lastFolderEnd - (firstFolderEnd + 1));
			}

			List<string> folderSounds = null;
			if (soundsMap.ContainsKey(subfolderName))
			{
				folderSounds = soundsMap[subfolderName];
			}
			else
			{
				folderSounds = new List<string>();
				soundsMap[subfolderName] = folderSounds;
				folderNames.Add(subfolderName);
			}

			folderSounds.Add(soundAssetPath);
		}

		public void SelectFolder(SoundFolderButton button)
		{
			// Pressing the folder that is already selected does nothing and leaves the shown
			// buttons untouched.
			if (selectedButton == button)
			{
				return;
			}

			if (selectedButton != null)
			{
				selectedButton.GetComponent<Button>().image.color = Color.white;
			}

			selectedButton = button;
			selectedButton.GetComponent<Button>().image.color = selectedFolderColor;

			Resources.UnloadUnusedAssets();

			// Every pooled button is hidden first, and GetSoundButton then reactivates hidden ones
			// in list order, so a folder with fewer sounds leaves the rest hidden.
			for (int i = 0; i < soundButtons.Count; i++)
			{
				soundButtons[i].gameObject.SetActive(false);
			}

			List<string> folderSounds = soundsMap[button.folder];

			for (int i = 0; i < folderSounds.Count; i++)
			{
				string path = folderSounds[i];
				SoundButton soundButton = GetSoundButton();
				soundButton.soundAsset = path;
				// The label is the part after the last slash, for example "cat" for
				// "sound/animals/cat".
				soundButton.text.text = path.Substring(path.LastIndexOf('/') + 1);
			}
		}

		SoundButton GetSoundButton()
		{
			SoundButton res = null;
			for (int i = 0; i < soundButtons.Count; i++)
			{
				SoundButton b = soundButtons[i];
				if (!b.gameObject.activeSelf)
				{
					res = b;
					res.gameObject.SetActive(true);
					break;
				}
			}

			if (res == null)
			{
				GameObject obj = GameObject.Instantiate(soundButtonPrefab);
				res = obj.GetComponent<SoundButton>();
				res.transform.SetParent(soundButtonsPanel, false);
				soundButtons.Add(res);
			}
			return res;
		}

        public override bool ExitModule()
        {
            PlayerSelector.StartPlayerSelector();
            return true;
        }
    }

}
