/*
 * Common base for every grid tile. Blocks sets Ground when it spawns a tile. The coordinate comes
 * from looking up the tile's parent group in that grid, so a tile has a coordinate only while it
 * sits under a registered group.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    public abstract class Block : MonoBehaviour
    {
        public Blocks Ground
        {
            get;
            set;
        }

        public virtual BlockGrid.Coordinate Coordinate
        {
            get
            {
                BlockGrid.Coordinate coordinate = BlockGrid.Coordinate.zero;
                Transform parentBlock = transform.parent;
                if (!Ground.Grid.TryGetCoordinate(parentBlock, out coordinate))
                {
                    throw new InvalidOperationException(String.Format("Unable to read coordinate for clicked block group {0}", parentBlock));
                }
                return coordinate;
            }
        }

        /// <summary>
        /// Blocks uses the size to scale spawned tiles to the cell width.
        /// </summary>
        public abstract Bounds GetBounds();

        /// <summary>
        /// Blocks calls this after every spawn and after a theme change to return the tile to its
        /// starting state.
        /// </summary>
        public abstract void ResetBlock();
    }
}
