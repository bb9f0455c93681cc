/*
 * Stores one Transform per grid cell, keyed by a row and column Coordinate, and creates that
 * cell's child object on first request at a position derived from the block size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.digging
{
	// Manages block groups in the scene's virtual grid.
	public class BlockGrid : MonoBehaviour
	{
		public struct Coordinate : IEquatable<Coordinate>
		{
			public int row, column;

			public Coordinate(int row, int column)
			{
				this.row = row;
				this.column = column;
			}

			public static readonly Coordinate zero = new Coordinate(0, 0);

			public override bool Equals(object obj)
			{
				return (obj is Coordinate && Equals((Coordinate)obj));
			}

			/// <summary>
			/// Mixes row and column with multiplier 7 from seed 13; row 1, column 2 gives (13 * 7 +
			/// 1) * 7 + 2 = 646.
			/// </summary>
			public override int GetHashCode()
			{
				int hash = 13;
				hash = (hash * 7) + row.GetHashCode();
				hash = (hash * 7) + column.GetHashCode();
				return hash;
			}

			public override string ToString()
			{
				return string.Format("[r: {0}, c: {1}]", row, column);
			}

			public bool Equals(Coordinate other)
			{
				return row == other.row && column == other.column;
			}
		}

		[SerializeField]
		private Vector2 blockSize = Vector2.one;

		private Dictionary<Coordinate, Transform> blockGroups = new Dictionary<Coordinate, Transform>();

		public Vector2 BlockSize { get { return blockSize; } }

		/// <summary>
		/// Returns a new list on every read, so changing it does not affect the grid.
		/// </summary>
		public List<Coordinate> UsedCoordinates { get { return new List<Coordinate>(blockGroups.Keys); } }

		/// <summary>
		/// Searches the map by value, so the cost grows with the number of groups; on a miss the
		/// coordinate is left at zero and false is returned.
		/// </summary>
		public bool TryGetCoordinate(Transform blockGroup, out Coordinate coordinate)
		{
			coordinate = Coordinate.zero;
			foreach (KeyValuePair<Coordinate, Transform> blockGroupPair in blockGroups)
			{
				if (blockGroupPair.Value == blockGroup)
				{
					coordinate = blockGroupPair.Key;
					return true;
				}
			}

			return false;
		}

		public Transform GetBlockGroup(int row, int column)
		{
			Transform blockGroup = null;
			if (!blockGroups.TryGetValue(new Coordinate(row, column), out blockGroup))
				return null;

			return blockGroup;
		}

		/// <summary>
		/// Only unregisters the group; its GameObject stays in the scene.
		/// </summary>
		public bool RemoveBlockGroup(Transform blockGroup)
		{
			Coordinate coordinate = Coordinate.zero;
			if (TryGetCoordinate(blockGroup, out coordinate))
			{
				return blockGroups.Remove(coordinate);
			}

			return false;
		}

		public Transform AddOrGetBlockGroup(int row, int column)
		{
			Transform blockGroup = GetBlockGroup(row, column);

			if (blockGroup == null)
			{
				GameObject go = new GameObject(string.Format("Block group (row {0}, column {1})", row, column));
				blockGroup = go.transform;
				blockGroup.SetParent(transform);
				blockGroup.localPosition = GetCoordinatePosition(row, column);

				blockGroups.Add(new Coordinate(row, column), blockGroup);
			}

			return blockGroup;
		}

		/// <summary>
		/// Columns grow to the right and rows downward: with block size (1, 1), row 2 column 3 lies
		/// at (3, -2) local to this grid.
		/// </summary>
		public Vector2 GetCoordinatePosition(int row, int column)
		{
			return new Vector2(column * BlockSize.x, -1 * row * BlockSize.y);
		}
	}
}
