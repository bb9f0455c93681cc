/*
 * Byte IDs for GraphoSerializable objects; AnalysisData is pinned at 6, so no member takes the
 * value 5.
 */
namespace QuateVia.ValtaNix.serialization
{
	public enum GraphoSerializableID : byte
	{
		PlayerInventory = 1,
		ShopInventoryProgress,
		Player,
		PlayerProgress,
		AnalysisData = 6,
		AvatarSettings,
		PlayedLevels,
		StickerBook,
		PlayerGroup,
		PlayerProgressOverview,
		PlayerAlerts
	}
}
