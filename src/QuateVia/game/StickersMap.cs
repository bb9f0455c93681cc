using UnityEngine;
using System;
using System.Collections.Generic;
using QuateVia.files;

namespace QuateVia.game {
	/**
	 * @brief Entry in the stickers map
	 */
	public struct StickerInfo {
		public int stickerID;
		public int price;
		public string spriteName;
		public override string ToString() {
			return string.Format("{0}|{1}|{2}", stickerID, price, spriteName);
		}

		/**
		 * @brief Parses a sticker info from given text
		 * @param text Text description of a sticker info
		 * @return Parsed sticker info
		 */
		public static StickerInfo Parse(string text) {
			// Expects "id|price|spriteName", the layout ToString writes. Fewer than three fields
			// throws IndexOutOfRangeException, a non-numeric id or price throws FormatException,
			// and extra fields are ignored.
			string[] parts = text.Split(new char[] { '|' });
			StickerInfo data = new StickerInfo();
			int p = 0;
			data.stickerID = int.Parse(parts[p++]);
			data.price = int.Parse(parts[p++]);
			data.spriteName = parts[p++];
			return data;
		}
	}

	/**
	 * @brief Manages the mapping between sticker IDs, its sprites and costs
	 */
	public class StickersMap {

		#region File paths
		/** @brief File path to stickers map data file */
		public const string STICKERS_MAP_FILE_PATH = "Assets/shared/StickerBook/Resources/StickersMap.txt";
		/** @brief File path to stickers map in resources */
		public const string STICKERS_MAP_RES_FILE = "StickersMap";
		#endregion

		/*
		 * singleton instance
		 */
		private static StickersMap _instance;

		/** List of all stickers in this map */
		public List<StickerInfo> stickers { get; private set; }

		/// <summary>
		/// Gets the singleton instance of the StickersMap
		/// </summary>
		public static StickersMap Instance {
			get {
				// The first access creates and loads the map. Later calls return the same instance
				// without reloading.
				if(_instance == null) {
					_instance = new StickersMap();
					_instance.Load();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Loads the stickers map
		/// </summary>
		public void Load() {

			//read files
			TextAsset stickersData = (TextAsset)Resources.Load(STICKERS_MAP_RES_FILE);

			if(stickersData != null) {
				List<string> lines = FileOperations.ReadTextLinesList(stickersData.bytes);
				stickers = new List<StickerInfo>(lines.Count);
				for(int i = 0; i < lines.Count; ++i) {
					var trimmed = lines[i].Trim();
					// Blank or whitespace-only lines are skipped so they never reach Parse.
					if(trimmed.Length <= 0) {
						continue;
					}
					StickerInfo sticker = StickerInfo.Parse(lines[i]);
					stickers.Add(sticker);
				}
			}else{
				// With no resource the map is empty, so GetStickerInfo throws for every ID.
				stickers = new List<StickerInfo>();
			}

			Resources.UnloadAsset(stickersData);

		}

		/// <summary>
		/// Gets the information of a sticker.
		/// </summary>
		/// <returns>The sticker info.</returns>
		/// <param name="prefabID">Prefab I.</param>
		public StickerInfo GetStickerInfo(int prefabID) {
			//just loop through all stickers, since they are probably few anyway
			for(int i = 0; i < stickers.Count; ++i) {
				StickerInfo sticker = stickers[i];
				// If an ID appears twice, the first entry in file order wins.
				if(sticker.stickerID == prefabID) {
					return sticker;
				}
			}
			// Unknown IDs throw instead of returning a default entry, so callers must only ask for
			// IDs present in the file.
			throw new System.ArgumentException("Sticker ID " + prefabID + " not found");
		}

		/// <summary>
		/// Determines whether this instance has a sticker with the given sprite name.
		/// </summary>
		/// <returns><c>true</c> if this instance has a sticker with the given sprite name.; otherwise, <c>false</c>.</returns>
		/// <param name="spriteName">Sprite name.</param>
		public bool ContainsSprite(string spriteName) {
			//loop over the stickers first
			for(int i = 0; i < stickers.Count; ++i) {
				// Exact, case-sensitive match on the sprite name.
				if(stickers[i].spriteName == spriteName) {
					return true;
				}
			}
			return false;
		}
	}
}
