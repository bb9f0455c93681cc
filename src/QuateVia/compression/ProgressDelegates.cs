namespace QuateVia.compression
{
	/// <summary>Progress of a zip extraction, 0..1.</summary>
	public delegate void ExtractionProgressDelegate(float progress);

	/// <summary>Progress of a zip creation, 0..1.</summary>
	public delegate void ArchivingProgressDelegate(float progress);
}
