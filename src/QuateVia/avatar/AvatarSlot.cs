/*
 * Bit flags for avatar equipment slots, one bit each, so slots combine with OR; none is 0.
 */
using System;
using QuateVia.avatar.items;

namespace QuateVia.avatar
{
	[Flags]
	public enum AvatarSlot
	{
		none = 0,
		hair = 1,
		hat = 2,
		shirt = 4,
		hands = 8,
		pants = 16,
		feet = 32,
		leftHandItem = 64,
		rightHandItem = 128,
		facialHair = 256,
		faceItem = 512,
		shoes = 1024,
		gloves = 2048,
		head = 4096
	}
}
