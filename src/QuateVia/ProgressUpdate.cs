namespace QuateVia
{
	/// <summary>State of a long process for a progress display: a message and the progress 0..1.</summary>
	public class ProgressUpdate
	{
		public string message;
		public float progress;

		/// <summary>
		/// Stores the values as given; progress is not clamped to 0..1.
		/// </summary>
		public ProgressUpdate(string message, float progress)
		{
			this.message = message;
			this.progress = progress;
		}
	}
}
