namespace QuateVia.levelselector.map {
  using UnityEngine;

  /// <summary>
  /// Keeps the object on the center of its grid cell. While enabled it follows the grid's changes;
  /// a disabled positioner only remembers the cell (e.g. while the object is moved along a path).
  /// </summary>
  public class GridPositioner : MonoBehaviour, IObserver {
    /// <summary>
    /// With no grid, the positioner neither registers nor moves the object.
    /// </summary>
    public Grid grid;

    [SerializeField]
    private Grid.Coordinate position;

    public Grid.Coordinate GetPosition() {
      return this.position;
    }

    public void SetPosition(Grid.Coordinate position) {
      this.position = position;
      // While disabled only the cell is stored. OnEnable moves the object onto it.
      if (this.enabled) {
        this.FollowGrid();
      }
    }

    public void Notify(Object sender) {
      this.FollowGrid();
    }

    private void OnEnable() {
      this.FollowGrid();
    }

    private void OnDisable() {
      // A disabled positioner stops following grid changes until enabled again.
      if (this.grid != null) {
        this.grid.Unregister(this);
      }
    }

    private void FollowGrid() {
      if (this.grid != null) {
        // Called on every move. Grid.Register ignores duplicates, so the observer is added only
        // once.
        this.grid.Register(this);
        this.transform.position = this.grid.GetWorldPositionOnCoordinates(this.position);
      }
    }
  }
}
