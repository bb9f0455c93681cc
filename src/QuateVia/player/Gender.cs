/*
 * Stored as a byte; Boy and Male alias boy (0), and Female aliases girl (1).
 */
using System;

namespace QuateVia.player
{
	[Serializable]
	public enum Gender : byte
	{
		boy = 0,
		girl = 1,
		Boy = boy,
		Male = boy,
		Female = girl,
	}
}
