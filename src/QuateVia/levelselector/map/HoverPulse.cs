/*
 * Pulses the object's scale from its Awake scale while the pointer is over it, driven by mouse
 * enter and exit events. The scale is restored on exit or disable.
 */
namespace QuateVia.levelselector.map {
  using QuateVia.game;
  using UnityEngine;

  /// <summary>
  /// Pulses the pawn's scale while the pointer hovers over it.
  /// </summary>
  public class HoverPulse : MonoBehaviour {
    public float amplitude = 0.1f;
    public float pulsesPerSecond = 2f;

    private Vector3 originalScale;
    private bool hovering;
    private float hoverStartTime;

    private void Awake() {
      this.originalScale = this.transform.localScale;
      this.gameObject.AddEventListener<MouseEnterEvent>(this.HandleMouseEnter);
      this.gameObject.AddEventListener<MouseExitEvent>(this.HandleMouseExit);
    }

    private void HandleMouseEnter(MouseEnterEvent e) {
      this.hovering = true;
      this.hoverStartTime = Time.time;
    }

    private void HandleMouseExit(MouseExitEvent e) {
      this.hovering = false;
      this.transform.localScale = this.originalScale;
    }

    private void Update() {
      if (this.hovering) {
        // Abs of sine peaks twice per sine period, so at 2 pulses per second the scale peaks 4
        // times a second, up to 1.1× with amplitude 0.1.
        float phase = (Time.time - this.hoverStartTime) * this.pulsesPerSecond * 2f * Mathf.PI;
        this.transform.localScale = this.originalScale * (1f + this.amplitude * Mathf.Abs(Mathf.Sin(phase)));
      }
    }

    /// <summary>
    /// Update stops running while disabled, so the scale is reset here.
    /// </summary>
    private void OnDisable() {
      this.hovering = false;
      this.transform.localScale = this.originalScale;
    }
  }
}
