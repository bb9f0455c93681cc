/*
 * Base for objects placed on the map grid. Position comes from the required GridPositioner and
 * size from a MapPawnBounds component. Subclasses supply save data and alpha. PlayersPosition is
 * kept as an offset from the pawn, so it moves with the pawn.
 */
namespace QuateVia.levelselector.map {
  using UnityEngine;

  [System.Serializable]
  [RequireComponent(typeof(GridPositioner))]
  public abstract class MapPawn : MonoBehaviour {
    private GridPositioner m_positioner;
    private MapLevelProgress m_level;

    [SerializeField]
    private Grid.Coordinate m_playersOffset = new Grid.Coordinate(0, -1);

    protected MapPawnBounds m_pawnBounds;

    public Grid.Coordinate PlayersPosition {
      get { return this.Positioner.GetPosition() + m_playersOffset; }
      set { m_playersOffset = value - this.Positioner.GetPosition(); }
    }

    /// <summary>
    /// Fetches the GridPositioner on first use and caches it.
    /// </summary>
    public GridPositioner Positioner {
      get {
        if (m_positioner == null) {
          m_positioner = GetComponent<GridPositioner>();
        }
        return m_positioner;
      }

      set { m_positioner = value; }
    }

    public MapLevelProgress Level {
      get { return m_level; }
      set { m_level = value; }
    }

    public virtual MapPawnBounds PawnBounds {
      get {
        // Fetched lazily; the bounds methods below need a MapPawnBounds on the same object.
        if (m_pawnBounds == null) {
          m_pawnBounds = GetComponent<MapPawnBounds>();
        }
        return m_pawnBounds;
      }
    }

    public bool Weakened { get; set; }

    public virtual Bounds GetPawnBoundsOnGrid(Grid grid) {
      Grid.Coordinate playerPosition = this.Positioner.GetPosition();
      return GetPawnBoundsOnGrid(grid, playerPosition);
    }

    public virtual Bounds GetPawnBoundsOnGrid(Grid grid, Grid.Coordinate coordinates) {
      // Bounds is a struct, so shifting this copy's center to the coordinate's world position
      // leaves the stored local bounds unchanged.
      Bounds bounds = PawnBounds.LocalBounds;
      Vector3 pawnPosition = grid.GetWorldPositionOnCoordinates(coordinates);
      bounds.center += pawnPosition;
      return bounds;
    }

    public virtual bool ShouldSave { get { return true; } }
    public abstract MapLevelProgress.Pawn GetProgressData();
    public abstract float Alpha { get; set; }

    public virtual void Activate() {
    }

    public virtual void CreateJoint() {
    }
  }
}
