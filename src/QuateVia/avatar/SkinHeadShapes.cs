namespace QuateVia.avatar
{
	/// <summary>
	/// Blend shape indices of the avatar's head mesh (ordered as BaseAvatar.Morphs).
	/// </summary>
	public enum SkinHeadShapes
	{
		/// <summary>
		/// Only the numeric values matter. They must match the blend shape indices of the head
		/// mesh.
		/// </summary>
		SadIndex = 3,
		SmileIndex = 2
	}
}
