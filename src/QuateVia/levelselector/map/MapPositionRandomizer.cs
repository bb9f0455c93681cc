namespace QuateVia.levelselector.map {
  using System.Collections.Generic;
  using UnityEngine;

  /// <summary>
  /// Picks random cells for new pawns, keeping them apart from the cells already taken.
  /// </summary>
  public class MapPositionRandomizer : MonoBehaviour {
    /// <summary>
    /// Smallest distance (in cells, in any direction) of a new pawn from the taken cells.
    /// </summary>
    public int minDistance = 2;
    /// <summary>
    /// Number of random picks tried before falling back to scanning every cell. With 0 it goes
    /// straight to the scan.
    /// </summary>
    public int randomTries = 50;

    /// <summary>
    /// A random cell of the rows between the columns (inclusive) at least minDistance from the taken cells;
    /// failing that any cell that is not taken, or Coordinate.Invalid if there is none.
    /// </summary>
    public Grid.Coordinate GetRandomPosition(int rows, int firstColumn, int lastColumn, ICollection<Grid.Coordinate> taken) {
      for (int i = 0; i < this.randomTries; ++i) {
        // Random.Range with ints excludes its maximum, so rows 0..rows-1 and columns
        // firstColumn..lastColumn can be picked.
        var candidate = new Grid.Coordinate(Random.Range(0, rows), Random.Range(firstColumn, lastColumn + 1));
        if (this.IsApart(candidate, taken)) {
          return candidate;
        }
      }

      // The scan runs column by column and returns the first cell far enough away. Meanwhile it
      // gathers the untaken cells as a fallback that ignores minDistance.
      var freeCells = new List<Grid.Coordinate>();
      for (int column = firstColumn; column <= lastColumn; ++column) {
        for (int row = 0; row < rows; ++row) {
          var cell = new Grid.Coordinate(row, column);
          if (this.IsApart(cell, taken)) {
            return cell;
          }
          if (!taken.Contains(cell)) {
            freeCells.Add(cell);
          }
        }
      }
      // Invalid only when every cell in the area is taken.
      return freeCells.Count > 0 ? freeCells[Random.Range(0, freeCells.Count)] : Grid.Coordinate.Invalid;
    }

    private bool IsApart(Grid.Coordinate cell, ICollection<Grid.Coordinate> taken) {
      foreach (var takenCell in taken) {
        // Chebyshev distance. Example: (2,3) against (3,5) gives max(1,2) = 2, which is apart for
        // minDistance 2. With no taken cells every cell is apart; with minDistance 0 or less even
        // taken cells are.
        int distance = Mathf.Max(Mathf.Abs(cell.Row - takenCell.Row), Mathf.Abs(cell.Column - takenCell.Column));
        if (distance < this.minDistance) {
          return false;
        }
      }
      return true;
    }
  }
}
