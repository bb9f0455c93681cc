/*
 * Holds a path as grid coordinates and mirrors it into the sibling BezierCurve as world positions.
 * grid must be assigned and Awake must have run before PathCoordinates is set.
 */
namespace QuateVia.levelselector.map {
  using System.Collections.Generic;

  using UnityEngine;

  [RequireComponent(typeof(BezierCurve))]
  public class MapPath : MonoBehaviour {
    protected List<Grid.Coordinate> pathCoordinates;
    protected BezierCurve curve;

    public Grid grid;

    public IList<Vector3> PathWorldPoints { get { return this.curve.Points; } }

    public virtual IList<Grid.Coordinate> PathCoordinates {
      get { return this.pathCoordinates; }
      set {
        // Copies the list, so later changes to the caller's list don't alter the stored
        // coordinates.
        this.pathCoordinates = new List<Grid.Coordinate>(value);
        var path = new List<Vector3>(value.Count);
        for (int i = 0; i < value.Count; ++i) {
          path.Add(this.grid.GetWorldPositionOnCoordinates(value[i]));
        }
        this.curve.Points = path;
      }
    }

    public virtual float Progress { get; set; }

    public BezierCurve Curve { get { return this.curve; } }

    protected virtual void Awake() {
      this.curve = this.GetComponent<BezierCurve>();
    }
  }
}
