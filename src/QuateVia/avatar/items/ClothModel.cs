/*
 * Cloth model choices, with None as 0 and one default model for each garment.
 */
namespace QuateVia.avatar.items
{
	public enum ClothModel
	{
		None,
		DefaultShirt,
		DefaultDress,
		DefaultHands,
		DefaultPants,
		DefaultFeet
	}
}
