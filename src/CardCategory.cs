/*
 * Bit flags for card categories; ALL combines all five, so values can be OR-ed together.
 */
using System;

[Flags]
public enum CardCategory
{
	MAP = 1,
	INGAME = 2,
	USE_ON_ACQUIRE = 4,
	INVENTORY = 8,
	WEARABLE = 0x10,
	ALL = MAP | INGAME | USE_ON_ACQUIRE | INVENTORY | WEARABLE
}
