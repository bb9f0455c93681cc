/*
 * Holds one level's definition: its names, settings copied from a template, raw content lines, and
 * override and adaptation data, plus fields that can point to another level or file. The full name
 * has the form "stream:level", and the FullName, StreamName and LevelName setters keep the three
 * names in step whenever one is set. AddContentRawData gathers content lines and can expand a
 * "file:" entry into the lines of a text resource. DeepCopy gives independent collections and
 * settings, so a copy can be changed without touching its source.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;
using System.IO;

using QuateVia.adaptation;
using QuateVia.ingame;

namespace QuateVia.levels {
	public class GameLevel : IDeepCopyable<GameLevel> {

		/// <summary>
		/// Backing fields for the name properties; each setter below rewrites the others so the
		/// names stay consistent.
		/// </summary>
		string _fullName;
		string _streamName;
		string _levelName;
		/// <summary>
		/// Null makes VisibleName fall back to LevelName.
		/// </summary>
		string _visibleName;
		
		public string templateName;
		public string referenceNextFromStream; // used for ending levels (stars) to point to beginning of next stream
		public string referenceLevel;
		public string referenceFile;
		public float levelProbabilityMultiplier = 1.0f;

		public GameLevel() {}

		/// <summary>
		/// The settings are a deep copy of the named template, so editing this level does not
		/// change the template. Assigning FullName also splits the template name on ':'.
		/// </summary>
		public GameLevel(string templateName) {
			this.templateName = templateName;
			this.contentRawData = new List<string>();

			LevelSettings template = LevelSettings.GetAddTemplate(templateName);
			this.settings = template.DeepCopy();

			FullName = templateName;
		}

		public string FullName {
			get {
				return _fullName;
			}
			set {
				if(_fullName == value) {
					return;
				}
				_fullName = value;
				// Splits only on a colon after the first character. For example, "s1:intro" gives
				// stream "s1" and level "intro", while ":intro" or "intro" give an empty stream
				// and the whole string as the level name.
				int index = _fullName.IndexOf(':');
				if(index > 0) {
					_streamName = _fullName.Substring(0, index);
					_levelName = _fullName.Substring(index+1);
				} else {
					_streamName = String.Empty;
					_levelName = _fullName;
				}
			}
		}

		public string StreamName {
			get {
				return _streamName;
			}
			set {
				if(_streamName == value) {
					return;
				}
				// Rebuilds the full name: stream "s2" with level "intro" gives "s2:intro", and a
				// null or empty stream gives just "intro".
				_streamName = value;
				if(String.IsNullOrEmpty(_streamName)) {
					_fullName = _levelName;
				} else {
					_fullName = string.Format("{0}:{1}", _streamName, _levelName);
				}
			}
		}

		public string LevelName {
			get {
				return _levelName;
			}
			set {
				if(_levelName == value) {
					return;
				}
				// Same rebuild as in StreamName, keeping the current stream.
				_levelName = value;
				if(String.IsNullOrEmpty(_streamName)) {
					_fullName = _levelName;
				} else {
					_fullName = string.Format("{0}:{1}", _streamName, _levelName);
				}
			}
		}

		public string VisibleName {
			get {
				if(_visibleName != null) {
					return _visibleName;
				}
				return this.LevelName;
			}
			set {
				_visibleName = value;
			}
		}

		public string description { get; set; }

		public bool IsFromLevelQueue { get; set; }



		public Dictionary<string, string> overrideSettingsRawData;
		public List<string> contentRawData;
		internal Dictionary<int, string> adaptationParamsRawData;

		#region Module get/set properties to simplify code (module long-form leftover)

		public LevelSettings settings {
			get;
			set;
		}

		public LevelSettings.AnalysisSettings analysisSettings {
			get {
				return settings.analysisSettings;
			}
		}

		public LevelSettings.AdaptationSettings adaptationSettings {
			get {
				return settings.adaptationSettings;
			}
		}

		public LevelSettings.ModuleSettings moduleSettings {
			get {
				return settings.moduleSettings;
			}
		}

		#endregion

		public virtual void Serialize(TextWriter stream) {
			throw new Exception("Not implemented");
		}

		public override string ToString() {
			return FullName;
		}

		#region Content and stream queueing

		/// <summary>
		/// True when either referenceLevel or referenceFile is set.
		/// </summary>
		public virtual bool IsReference() {
			return !(referenceLevel == null && referenceFile == null);
		}

		#endregion


		#region Content and levels

		public void AddContentRawData(string data) {
			// Trimming comes before the prefix check, so leading spaces before "file:" are
			// accepted.
			data = data.Trim();
			// We allow to refer to a file containing additional levels
			if(data.StartsWith("file:")) {
				// The resource's lines are added as they are, empty lines included, and are not
				// expanded again if they start with "file:". A missing or empty resource logs an
				// error and adds nothing.
				string resource = data.Substring(5).Trim();
				string content = ResourceList.Instance.GetText(resource);
				if(!string.IsNullOrEmpty(content)) {
					// We have a list of content in the text file
					using (TextReader reader = new StringReader(content)) {
						string line;
						while((line = reader.ReadLine()) != null) {
							contentRawData.Add(line);
						}
					}
				} else {
					UnityEngine.Debug.LogError("Levels file refers to the file \"" + resource + "\" but it was not found.");
				}
			} else {
				contentRawData.Add(data);
			}
		}
		
		/// <summary>
		/// Logs which level lacks the sprite, then rethrows so the caller still sees the failure.
		/// </summary>
		private Sprite GetLevelPicture(string spriteName) {
			try {
				Sprite sprite = ResourceList.Instance.GetSprite(spriteName);
				return sprite;
			} catch(Exception e) {
				UnityEngine.Debug.LogError("No sprite for level " + this.FullName);
				throw e;
			}
		}

		/// <summary>
		/// Returns one sprite, or two when an overlay is set, with the base icon first. Without a
		/// levelIcon, the name is "LevelIcons/" plus the game module's name.
		/// </summary>
		public Sprite[] GetLevelPicture() {
			var iconName = settings.levelIcon;
			if(iconName == null) { 
				iconName = "LevelIcons/" + settings.moduleSettings.gameModule.ToString();
			}
			var sprites = new List<Sprite>();
			sprites.Add(GetLevelPicture(iconName));
			if(settings.iconOverlay != null) {
				sprites.Add(GetLevelPicture(settings.iconOverlay));
			}
			return sprites.ToArray();
		}
		#endregion

		/// <summary>
		/// Calls to this method are compiled only when UNITY_EDITOR or INTEGRATION_TESTS_STANDALONE
		/// is defined; otherwise they are dropped.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		[Conditional("INTEGRATION_TESTS_STANDALONE")]
		public void AddTestItems(int numItems) {
			// Find the items from the soundpool
			string soundFolder = "sound";
			if(LaunchConfig.Instance.gameID == GameID.Norbetec){//for testing
				settings.trialSettings.soundFolder = "sound/stream1";
			}
			// A folder that already starts with "sound" is used as it is; any other is placed
			// under "sound/", so "animals" becomes "sound/animals".
			if(settings.trialSettings.soundFolder != null) {
				if(settings.trialSettings.soundFolder.StartsWith("sound")) {
					soundFolder = settings.trialSettings.soundFolder;
				} else {
					soundFolder = soundFolder + "/" + settings.trialSettings.soundFolder;
				}
			}

			List<string> sounds = ResourceList.Instance.ListSoundsInDirectory(soundFolder, true, false);			
			foreach(string fullPath in sounds) {
				// Extract only the sound's name, defined as everything after the last directory separator and before the first '.' (or '$') character.
				int iDirectorySeparator = fullPath.LastIndexOf('/') + 1;
				int iEndCharacter = fullPath.IndexOf('$', iDirectorySeparator);
				if(iEndCharacter < 0) {
					iEndCharacter = fullPath.IndexOf('.', iDirectorySeparator);
				}
				string soundName = fullPath.Substring(iDirectorySeparator, iEndCharacter - iDirectorySeparator);
				// Duplicates are skipped, and the limit counts content that was already present,
				// so numItems caps the total.
				if(!contentRawData.Contains(soundName)) {
					contentRawData.Add(soundName);
					if(contentRawData.Count >= numItems) {
						break;
					}
				}
			}
			// When the list is still empty, the strings "1" through numItems are added instead.
			if(contentRawData.Count > 0) {
				UnityEngine.Debug.Log("Added " + contentRawData.Count + " test items");
			} else {
				UnityEngine.Debug.LogWarning("Could not find any items in " + soundFolder + ", faking items");
				for(int i = 1; i <= numItems; ++i) {
					contentRawData.Add(i.ToString());
				}
			}
		}

		public GameLevel DeepCopy() {
			// MemberwiseClone shares every reference field, so the three collections and the
			// settings are then replaced with copies; strings and other fields stay shared.
			GameLevel copy = (GameLevel) this.MemberwiseClone();
			if(overrideSettingsRawData != null) {
				copy.overrideSettingsRawData = new Dictionary<string, string>(overrideSettingsRawData);
			}
			if(adaptationParamsRawData != null) {
				copy.adaptationParamsRawData = new Dictionary<int, string>(adaptationParamsRawData);
			}
			if(this.contentRawData != null) {
				copy.contentRawData = new List<string>(this.contentRawData);
			}			
			if(settings != null) {
				copy.settings = settings.DeepCopy();
			}
			return copy;
		}
	}
}
