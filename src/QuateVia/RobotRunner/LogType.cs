/*
 * Kinds of log message, numbered zero to four in declared order.
 */
namespace QuateVia.RobotRunner
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}
}
