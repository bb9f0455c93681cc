/*
 * Equality comparer for AvatarSlot: values are equal when they match and are hashed by their
 * integer value.
 */
using System.Collections;
using System.Collections.Generic;

namespace QuateVia.avatar
{
	public struct AvatarSlotComparer : IEqualityComparer<AvatarSlot>
	{
		public bool Equals ( AvatarSlot x, AvatarSlot y )
		{
			return x == y;
		}

		public int GetHashCode ( AvatarSlot obj )
		{
			return ( int ) obj;
		}
	}
}
