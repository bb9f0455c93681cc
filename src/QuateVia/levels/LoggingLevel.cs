/*
 * Bit flags, so mini logs and full logs can be enabled separately or together; None is zero.
 */
using System;

namespace Quatevia.levels
{
	[Flags]
	public enum LoggingLevel
	{
		None = 0,
		MiniLogs = 1 << 0,
		FullLogs = 1 << 1,
	}
}
