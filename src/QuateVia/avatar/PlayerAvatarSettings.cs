/*
 * Keeps a player's avatar look (gender, hair, skin, clothes and pants colours, and equipped item
 * IDs) in a protobuf object and persists it to a per-player file. Setters record changes through
 * Changed: gender with Normal importance, the rest marked as not triggering a server save. They
 * also raise gender or colour events so avatars can redraw. File reads and writes share one static
 * lock, while edits and serialization lock on the protobuf object. A file that fails to load is
 * renamed to a backup and null is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using QuateVia.Protobuf.Player;
using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using QuateVia.files;

namespace QuateVia.avatar
{
	[System.Serializable]
	public class PlayerAvatarSettings : ChangeablePlayerData, IAvatarCustomization
	{
	    public const short VERSION = 2;
	    public const string FILE_NAME = "avatarsettings.proto";

		private static System.Object avatarFileLock = new System.Object();

		private ProtoAvatarSettings protoData = new ProtoAvatarSettings();

		public event BaseAvatar.AvatarChangedListener genderChangedListener;
		public event BaseAvatar.AvatarChangedListener colorChangedListener;

		public PlayerAvatarSettings()
		{
		}

		public PlayerAvatarSettings(long playerID, Gender gender = Gender.Male)
		{
			protoData.playerID = playerID;
			protoData.gender = (byte)gender;
		}

		public override long PlayerID
		{
			get {
				return protoData.playerID;	
			}
			set {
				if (value != protoData.playerID)
				{
					lock(protoData)
					{
						protoData.playerID = value;
					}
				}
			}
		}

		public Gender Gender
		{
			get
			{
				return (Gender)protoData.gender;
			}
			set
			{
				byte bValue = (byte)value;
				// Only a real change is recorded and announced, so assigning the same gender is
				// silent.
				if (bValue != protoData.gender)
				{
					protoData.gender = bValue;
					Changed( DataChangeImportance.Normal );
					CallOnGenderChange();
				}
			}
		}

		public int HairColorPrefabID
		{
			get {
				return protoData.hairColorPrefabID;
			}
			// Setting a colour ID alone raises no colour event; the Unlock setters below do both.
			set {
				protoData.hairColorPrefabID = value;
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

		public Color HairColor
		{
			get {
				// The stored ID is resolved to a colour, falling back to the first default hair
				// colour ID.
				return AvatarColors.GetColor(HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0]);
			}
		}

		public ColorUnlock HairColorUnlock
		{
			get {
				return AvatarColors.GetColorUnlock(HairColorPrefabID, AvatarColors.DEFAULT_HAIR_COLOR_IDS[0]);
			}
			set {
				HairColorPrefabID = value.prefabID;
				CallOnColorChange();
			}
		}

		public Color SkinColor
		{
			get
			{
				// Skin is the only colour kept as a value rather than an ID. It is packed as ARGB
				// in a signed int through uint casts, so the bits survive the round trip.
				return ((uint)protoData.skinColor).ARGBUIntToColor();
			}
			set
			{
				protoData.skinColor = (int)value.ColorToARGBUInt();
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
				CallOnColorChange();
			}	
		}	

		public int ClothesColorPrefabID
		{
			get {
				return protoData.clothesColorPrefabID;
			}
			set {
				protoData.clothesColorPrefabID = value;
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

		public Color ClothesColor
		{
			get {
				return AvatarColors.GetColor(ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
			}
		}

		public ColorUnlock ClothesColorUnlock
		{
			get {
				return AvatarColors.GetColorUnlock(ClothesColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
			}
			set {
				ClothesColorPrefabID = value.prefabID;
				CallOnColorChange();
			}
		}

		public int PantsColorPrefabID
		{
			get {
				return protoData.pantsColorPrefabID;
			}
			set {
				protoData.pantsColorPrefabID = value;
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

		public Color PantsColor
		{
			get {
				// Pants share the clothes default.
				return AvatarColors.GetColor(PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
			}
		}

		public ColorUnlock PantsColorUnlock
		{
			get {
				return AvatarColors.GetColorUnlock(PantsColorPrefabID, AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[0]);
			}
			set {
				PantsColorPrefabID = value.prefabID;
				CallOnColorChange();
			}
		}

		public List<int> EquippedItems
		{
			get
			{
				return protoData.equippedItems;
			}
		}

		public override string ToString ()
		{
			return string.Format ("[PlayerAvatarSettings: PlayerID={0}, Gender={1}, HairColorPrefabID={2}, SkinColor={3}, ClothesColorPrefabID={4}, PantsColorPrefabID={5}, EquippedItems={6}]", PlayerID, Gender, HairColorPrefabID, SkinColor, ClothesColorPrefabID, PantsColorPrefabID, EquippedItems.ListToString(','));
		}




		public static PlayerAvatarSettings LoadFromFile(long playerID)
		{
			// Player ID 0 gets unsaved default settings instead of a file lookup.
			if (playerID == 0)
				return new PlayerAvatarSettings(playerID); //create a default avatar for an invalid player id (demo mode)

			FileInfo file = GetFile(playerID);
			return LoadFromFile(file);
		}
		
		public static PlayerAvatarSettings LoadFromFile(FileInfo file)
		{
			// A missing or empty file returns null, as does any read or parse failure.
			if (file.Exists && file.Length > 0)
			{
				try
				{
					byte[] fileBytes = null;
					lock(avatarFileLock)
					{
						fileBytes = FileOperations.ReadBinaryFileBytesAuto(file);
					}
					PlayerAvatarSettings avatarSettings = new PlayerAvatarSettings();
					avatarSettings.Deserialize(fileBytes);
					return avatarSettings;
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
	
					// The broken file is moved aside so the next load finds no file instead of
					// failing again.
					var backupFileName = FileOperations.GetBakFileName(file.FullName);
					Debug.LogError(string.Format("Failed to load avatar settings, renaming {0} to {1}", file.FullName, backupFileName));

					file.MoveTo(backupFileName);
				}
			}
			
			return null;
		}
		
		override public void SaveToDisk(byte[] bytes)
		{
			var file = GetFile(protoData.playerID);
			lock(avatarFileLock)
			{
				// Null or empty bytes mean the stored file is deleted; Refresh updates the cached
				// FileInfo state.
				if (bytes == null || bytes.Length <= 0)
				{
					// Delete the file
					if (file.Exists)
					{
						file.Delete();
						file.Refresh();
					}
				} else {
					FileOperations.WriteBinaryFileAuto(bytes, file, FileOperations.DefaultFileFlags);
				}
			}
		}

		public void Deserialize(byte[] bytes)
		{
			// Empty input keeps the current data, and a null parse result is replaced with empty
			// data, so protoData is never left null.
			if (bytes != null && bytes.Length > 0)
			{
				protoData = ProtoSerializer.DeserializeProtoObject<ProtoAvatarSettings>(bytes);
			}
			if (protoData == null)
			{
				protoData = new ProtoAvatarSettings();
			}
		}

		public override byte[] Serialize()
		{
			lock (protoData)
			{
				return ProtoSerializer.SerializeProtoObject<ProtoAvatarSettings>(protoData);
			}
		}

		internal void UnEquipItem(int itemID)
		{
			// With no list there is nothing to remove, and no change is recorded.
			if (protoData.equippedItems == null)
				return;

			lock(protoData)
			{
				protoData.equippedItems.Remove(itemID);
			}
			Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
		}
		internal void EquipItem(int itemID)
		{
			// The list is created on first equip. IDs already present are skipped, so there are no
			// duplicates and no change is recorded for them.
			if (protoData.equippedItems == null)
			{
				protoData.equippedItems = new List<int>();
			}
			if (!protoData.equippedItems.Contains(itemID))
			{
				lock(protoData)
				{
					protoData.equippedItems.Add(itemID);
				}
				Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
			}
		}

		internal bool IsEquipped(int itemID)
		{
			return protoData.equippedItems != null && protoData.equippedItems.Contains(itemID);
		}

		public GraphoSerializableID GetSerializableID()
		{
			return GraphoSerializableID.AvatarSettings;
		}

		protected void CallOnGenderChange()
		{
			if (genderChangedListener != null)
				genderChangedListener(true);
		}

		protected void CallOnColorChange()
		{
			if (colorChangedListener != null)
				colorChangedListener(true);
		}

		public static FileInfo GetFile(long playerID)
		{
			// The file name is fixed, so each player ID maps to one settings file in that player's
			// storage.
			return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
		}

	}
}
