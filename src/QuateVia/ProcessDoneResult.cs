namespace QuateVia
{
	/// <summary>How a long process (download, extraction, archiving) ended.</summary>
	public enum ProcessDoneResult
	{
		RESULT_OK,
		/// <summary>
		/// An alias of RESULT_OK with the same value, so the two compare equal.
		/// </summary>
		OK = RESULT_OK,
		RESULT_CANCEL,
		RESULT_ERROR
	}

	public delegate void ProcessDoneDelegate(ProcessDoneResult result);
}
