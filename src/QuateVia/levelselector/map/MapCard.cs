namespace QuateVia.levelselector.map {
  using System.Collections;
  using UnityEngine;

  /// <summary>
  /// Shows a card spinning on the map and uses it.
  /// </summary>
  public class MapCard : MonoBehaviour {
    public float spinDuration = 1.5f;
    public float spinDegreesPerSecond = 720f;

    public Card Card { get; set; }

    /// <summary>
    /// Spins the card, uses it, waits for the card's effect to show and hides the card.
    /// </summary>
    public IEnumerator PlayCard() {
      // Time-based spin, independent of frame rate: 1.5 s at 720 degrees per second is about 1080
      // degrees, three turns.
      float endTime = Time.time + this.spinDuration;
      while (Time.time < endTime) {
        this.transform.Rotate(0f, this.spinDegreesPerSecond * Time.deltaTime, 0f);
        yield return null;
      }
      // Ends face-on whatever angle the last frame left.
      this.transform.localRotation = Quaternion.identity;

      // Waits only when Use returns true and the behaviour is a BaseMapCardBehaviour with a
      // positive delay. A null Card is just hidden.
      if (this.Card != null && this.Card.Use()) {
        var mapCardBehaviour = this.Card.CardBehaviour as BaseMapCardBehaviour;
        if (mapCardBehaviour != null && mapCardBehaviour.AfterUseDelay > 0f) {
          yield return new WaitForSeconds(mapCardBehaviour.AfterUseDelay);
        }
      }

      // The card is hidden at the end whether or not it was used.
      this.gameObject.SetActive(false);
    }
  }
}
