namespace QuateVia.avatar
{
	/// <summary>
	/// Blend shape indices of the avatar's head mesh.
	/// </summary>
	public enum SkinHeadShapes
	{
		SadIndex = 0,
		SmileIndex = 1
	}
}
