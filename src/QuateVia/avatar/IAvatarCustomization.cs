/*
 * Read-only view of an avatar's gender, its skin, hair, clothes and pants colors, and its equipped
 * item ids, with events raised when the gender or colors change.
 */
using QuateVia.player;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.avatar
{
	public interface IAvatarCustomization
	{
		Gender Gender { get; }

		Color SkinColor { get; }
		Color HairColor { get; }
		Color ClothesColor { get; }
		Color PantsColor { get; }

		List<int> EquippedItems { get; }

		event BaseAvatar.AvatarChangedListener genderChangedListener;
		event BaseAvatar.AvatarChangedListener colorChangedListener;
	}
}
