/*
 * Bit flags for card features, one bit per flag, so a card can carry any combination of them.
 */
using System;

[Flags]
public enum CardFeature
{
	AvatarColorUnlock = 1,
	AvatarScaler = 2,
	AvatarHair = 4,
	AvatarClothing = 8,
	AvatarClothingHead = 0x10,
	AvatarClothingTorso = 0x20,
	AvatarClothingHands = 0x40,
	AvatarClothingLegs = 0x80,
	AvatarClothingFeet = 0x100,
	AvatarWearableItem = 0x200,
	CosmeticFluff = 0x400,
	PossibleReward = 0x800,
	MapExtra = 0x1000,
	IngameAffectsAdaptation = 0x2000,
	IngameAffectsTrials = 0x4000,
	NotForSale = 0x8000,
	Colorable = 0x10000,
	/// <summary>
	/// 0x1FFFF sets the low seventeen bits, which covers every single flag declared above.
	/// </summary>
	ALL = 0x1FFFF
}
