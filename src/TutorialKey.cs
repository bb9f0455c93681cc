/// <summary>
/// Byte keys for tutorials; None is an alias of NONE (0), and FirstWearableAcquired is pinned at 4,
/// which leaves 3 unused.
/// </summary>
public enum TutorialKey : byte
{
	NONE,
	None = NONE,
	FirstColorUnlock,
	FirstUsableAcquired,
	FirstWearableAcquired = 4,
	PlayerInventory,
	PlayerAvatarMenu,
	Shop,
	StickerBook,
	ColorsButton,
	TreasureChest,
	StickerShop,
	StickerBookNewPage,
	LevelButton,
	StreamButton
}
