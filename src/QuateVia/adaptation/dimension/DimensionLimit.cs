using QuateVia.player;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Keeps the adaptation of a content type below the given dimension (content index) until the named
	/// dimension trigger has been reached by the player.
	/// </summary>
	public class DimensionLimit
	{
		public ContentType targetContent;
		public int dimensionLimitIndex;
		public string releaseTrigger;

		public DimensionLimit(ContentType targetContent, int dimensionLimitIndex, string releaseTrigger)
		{
			this.targetContent = targetContent;
			this.dimensionLimitIndex = dimensionLimitIndex;
			this.releaseTrigger = releaseTrigger;
		}

		/// <summary>
		/// A limit with no release trigger stays active for good. Otherwise it lifts once the
		/// player's progress holds the trigger under adaptationTrigger.
		/// </summary>
		public bool isActive()
		{
			if (string.IsNullOrEmpty(releaseTrigger))
			{
				return true;
			}
			return !PlayerHandler.CurrentPlayer.progress.CheckTriggers(ProgressID.adaptationTrigger, releaseTrigger);
		}
	}
}
