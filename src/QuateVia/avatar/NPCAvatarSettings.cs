/*
 * Holds an NPC's gender and four colours as inspector-editable values and reports changes through
 * the same listener events avatars use for players. Each property setter stores the value and
 * fires the matching event with true, whether or not the value differs. The Candlelight
 * backing-field attribute pairs each serialized field with its property in the inspector. Items
 * are not tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using Candlelight;
using QuateVia.player;

namespace QuateVia.avatar
{
	[System.Serializable]
	public class NPCAvatarSettings : MonoBehaviour, IAvatarCustomization
	{
		[SerializeField][PropertyBackingField("Gender")]
		private Gender _gender;
	
		[SerializeField][PropertyBackingField("SkinColor")]
		private Color _skinColor = new Color32(208, 169, 98, 255);
	
		[SerializeField][PropertyBackingField("HairColor")]
		private Color _hairColor = new Color32(49, 25, 0, 255);
	
		[SerializeField][PropertyBackingField("ClothesColor")]
		private Color _clothesColor = Color.blue;
	
		[SerializeField][PropertyBackingField("PantsColor")]
		private Color _pantsColor = Color.red;
	
		public event BaseAvatar.AvatarChangedListener genderChangedListener;
		public event BaseAvatar.AvatarChangedListener colorChangedListener;
		public event BaseAvatar.AvatarChangedListener itemsChangedListener;
	
		public Gender Gender
		{
			get
			{
				return _gender;
			}
			set
			{
				_gender = value;
				CallOnGenderChange();
			}
		}
	
		public Color SkinColor
		{
			get
			{
				return _skinColor;
			}
			set
			{
				_skinColor = value;
				CallOnColorChange();
			}	
		}
	
		public Color HairColor
		{
			get
			{
				return _hairColor;
			}
			set
			{
				_hairColor = value;
				CallOnColorChange();
			}
		}
	
		public Color ClothesColor
		{
			get
			{
				return _clothesColor;
			}
			set
			{
				_clothesColor = value;
				CallOnColorChange();
			}
		}
	
		public Color PantsColor
		{
			get
			{
				return _pantsColor;
			}
			set
			{
				_pantsColor = value;
				CallOnColorChange();
			}
		}
	
		/// <summary>
		/// Always null, telling callers this NPC has no equipped item list.
		/// </summary>
		public List<int> EquippedItems
		{
			get
			{
				return null;
			}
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
	
		protected void CallOnItemChange()
		{
			if (itemsChangedListener != null)
				itemsChangedListener(true);
		}
	}
}
