namespace QuateVia.levelselector.map {
  using UnityEngine;

  /// <summary>
  /// Zoom-in transition: the wrapper (an opening in a screen-filling cover) is scaled by zoom, so that going
  /// from 1 to 0 closes the cover onto the point where the wrapper is placed.
  /// </summary>
  public class ZoomFill : MonoBehaviour {
    public float zoom = 1f;

    [SerializeField]
    private Transform wrapper;

    private Vector3 wrapperScale = Vector3.one;

    public Transform Wrapper {
      get { return this.wrapper; }
    }

    public float Zoom {
      get { return this.zoom; }
      set {
        this.zoom = value;
        this.ApplyZoom();
      }
    }

    private void Awake() {
      // The scale at Awake is the reference for zoom 1; zoom 0.5 halves it.
      this.wrapperScale = this.wrapper.localScale;
    }

    private void LateUpdate() {
      // Re-applied every frame so that changes to the public field, which skip the property, still
      // show.
      this.ApplyZoom();
    }

    private void ApplyZoom() {
      this.wrapper.localScale = this.wrapperScale * this.zoom;
    }
  }
}
