namespace QuateVia.levelselector.map {
  using UnityEngine;

  /// <summary>
  /// Reads and sets the grid cell of an object placed on the map grid (through its GridPositioner).
  /// </summary>
  public static class CoordinateReader {
    /// <summary>
    /// The object needs a GridPositioner. Without one, GetComponent returns null and this call
    /// throws.
    /// </summary>
    public static Grid.Coordinate GetCoordinates(Transform transform) {
      return transform.GetComponent<GridPositioner>().GetPosition();
    }

    /// <summary>
    /// The object moves to the cell only while its positioner is enabled.
    /// </summary>
    public static void SetCoordinates(Transform transform, Grid.Coordinate coordinates) {
      transform.GetComponent<GridPositioner>().SetPosition(coordinates);
    }
  }
}
