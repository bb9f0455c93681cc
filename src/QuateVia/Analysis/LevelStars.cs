
/*
 * Earned stars for a level; AllStars requires a positive maximum.
 */
namespace QuateVia.Analysis {
	public struct LevelStars {
		public int stars;
		public int maxStars;

		public bool AllStars {
			get {
				return maxStars > 0 && stars >= maxStars;
			}
		}
	}

}
