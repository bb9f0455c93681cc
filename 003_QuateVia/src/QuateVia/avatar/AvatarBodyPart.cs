using System;

namespace QuateVia.avatar
{
	[Serializable]
	public enum AvatarBodyPart : byte
	{
		Avatar,
		Head
	}
}
