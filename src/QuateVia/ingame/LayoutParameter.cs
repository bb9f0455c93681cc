using QuateVia;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// TrialBuilder parameters.
    /// </summary>
    public class LayoutParameter
    {
        /// <summary>
        /// Layout orientation, either horizontal or vertical.
        /// </summary>
        public LayoutOrientation orientation;
        /// <summary>
        /// Maximum amount of columns to place items in.
        /// </summary>
        public int maxColumns;
        /// <summary>
        /// Maximum amount of rows to place items in.
		/// DEPRECATED.
        /// </summary>
        public int maxRows;

        public bool customLayout;
    }
}
