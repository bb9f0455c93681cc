using System;

namespace QuateVia.player
{
	[Serializable]
	public enum Gender : byte
	{
		boy = 0,
		girl = 1,
	}
}
