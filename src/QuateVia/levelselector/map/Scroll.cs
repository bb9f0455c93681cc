namespace QuateVia.levelselector.map {
  using UnityEngine;

  /// <summary>
  /// The map's scroll bar: the clickable bar (its collider) moves along x to the target distance from its
  /// start position, rolling there at rollingSpeed when animateRolling is set, otherwise at once.
  /// </summary>
  [RequireComponent(typeof(Collider))]
  public class Scroll : MonoBehaviour {
    public float rollingSpeed = 5f;

    [System.NonSerialized]
    public bool animateRolling;

    private Vector3 startPosition;

    public float TargetDistance { get; set; }

    public float CurrentDistance { get; private set; }

    public Bounds BarBounds {
      get { return this.GetComponent<Collider>().bounds; }
    }

    private void Awake() {
      // Distances are measured from the position at Awake, so moving the object later shifts the
      // whole range.
      this.startPosition = this.transform.position;
    }

    private void Update() {
      if (this.animateRolling) {
        // Moves at most rollingSpeed units per second without overshooting; at 5 and 60 fps that
        // is about 0.083 per frame.
        this.CurrentDistance = Mathf.MoveTowards(this.CurrentDistance, this.TargetDistance, this.rollingSpeed * Time.deltaTime);
      } else {
        this.CurrentDistance = this.TargetDistance;
      }
      this.transform.position = this.startPosition + Vector3.right * this.CurrentDistance;
    }
  }
}
