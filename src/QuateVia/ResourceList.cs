using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// The game's content in Resources, named by its path with or without the extension ("levels/levels.txt").
	/// Resources cannot list its files, so the list of them is the resource file "resourcelist" (one path per line,
	/// relative to Resources, with its extension); Exists and the sound listings go by it.
	/// </summary>
	public class ResourceList
	{
		public const string RESOURCE_LIST_FILE = "resourcelist";
		private static readonly string[] SOUND_EXTENSIONS = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		private static ResourceList instance;

		public static ResourceList Instance
		{
			get
			{
				if (instance == null)
					instance = new ResourceList();
				return instance;
			}
		}

		private readonly List<string> paths = new List<string>();
		/// <summary>
		/// Case-insensitive. Each path is held both with and without its extension, so
		/// "levels/levels" and "levels/levels.txt" both exist.
		/// </summary>
		private readonly HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private ResourceList()
		{
			TextAsset list = Resources.Load<TextAsset>(RESOURCE_LIST_FILE);
			// Without the list, Exists is false for every name and the sound listings are empty,
			// but loading by name still works.
			if (list == null)
			{
				Debug.LogError("Resource list not found: " + RESOURCE_LIST_FILE);
				return;
			}
			foreach (string line in FileOperations.ReadTextLinesList(list.bytes, true))
			{
				// Normalized the same way as the names asked for, so both sides compare alike.
				string path = ResourceListHelper.NormalizeDirectory(line.Trim());
				paths.Add(path);
				names.Add(path);
				names.Add(WithoutExtension(path));
			}
		}

		private static string WithoutExtension(string path)
		{
			int dot = path.LastIndexOf('.');
			// A dot counts only in the last path part: "a.b/c" stays as it is, and "a/c.txt"
			// becomes "a/c".
			return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
		}

		private static string ResourcePath(string name)
		{
			// Resources.Load takes the path without its extension.
			return WithoutExtension(ResourceListHelper.NormalizeDirectory(name));
		}

		public bool Exists(string name)
		{
			// Goes only by the list file, not by what Resources actually holds.
			return names.Contains(ResourceListHelper.NormalizeDirectory(name));
		}

		/// <summary>The text of the file, or null if there is none.</summary>
		public string GetText(string name)
		{
			TextAsset text = Resources.Load<TextAsset>(ResourcePath(name));
			return text != null ? text.text : null;
		}

		/// <exception cref="FileNotFoundException">There is no such sprite.</exception>
		public Sprite GetSprite(string name)
		{
			Sprite sprite = Resources.Load<Sprite>(ResourcePath(name));
			if (sprite == null)
			{
				throw new FileNotFoundException("Sprite not found: " + name);
			}
			return sprite;
		}

		/// <summary>The paths of the sounds in the folder (and its subfolders if recursive), without their extensions if removeExtension.</summary>
		public List<string> ListSoundsInDirectory(string directory, bool recursive, bool removeExtension)
		{
			// The trailing "/" keeps the folder "sound" from matching "sounds/x.wav".
			string prefix = ResourceListHelper.NormalizeDirectory(directory) + "/";
			List<string> sounds = new List<string>();
			foreach (string path in paths)
			{
				if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					continue;
				// When not recursive, paths with another "/" after the prefix are skipped; they
				// lie in subfolders.
				if (!recursive && path.IndexOf('/', prefix.Length) >= 0)
					continue;
				// The extension is compared in lower case, so ".WAV" also counts.
				if (Array.IndexOf(SOUND_EXTENSIONS, Path.GetExtension(path).ToLowerInvariant()) < 0)
					continue;
				sounds.Add(removeExtension ? WithoutExtension(path) : path);
			}
			return sounds;
		}
	}
}
