/*
 * Byte-backed avatar parts; Body and FullBody are aliases of Avatar (0), and Head is 1.
 */
using System;

namespace QuateVia.avatar
{
	[Serializable]
	public enum AvatarBodyPart : byte
	{
		Avatar,
		Body = Avatar,
		FullBody = Avatar,
		Head
	}
}
