using QuateVia.adaptation.generaldimension;
using QuateVia.player;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// A one-off progress step: reached when the player knows the given share of a content type, after which it is
	/// recorded in the player's progress under its name.
	/// </summary>
	public class DimensionTrigger
	{
		public string name;
		public ContentType targetContent;
		public float knownPercentage;

		public DimensionTrigger(string name, ContentType targetContent, float knownPercentage)
		{
			this.name = name;
			this.targetContent = targetContent;
			this.knownPercentage = knownPercentage;
		}

		/// <summary>
		/// The trigger counts as reached on equality, and knownPercentage must use the same scale
		/// as GetPercentageKnown.
		/// </summary>
		public bool triggerReached(GeneralDimensionAdaptation gda)
		{
			return gda.GetPercentageKnown(targetContent) >= knownPercentage;
		}

		public void applyTrigger(PlayerProgress progress)
		{
			progress.AddTrigger(ProgressID.adaptationTrigger, name);
		}
	}
}
