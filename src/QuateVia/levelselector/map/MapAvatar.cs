namespace QuateVia.levelselector.map {
  using QuateVia.avatar;
  using UnityEngine;

  /// <summary>
  /// The player's avatar on the map.
  /// </summary>
  public class MapAvatar : MonoBehaviour {
    /// <summary>
    /// The player chose to walk somewhere: the avatar stops looking at what it was looking at.
    /// </summary>
    public void PlayerMoved() {
      // Both components are optional. Each found one has its own look-at target cleared, so
      // neither keeps pointing at the old target.
      var eyes = this.GetComponentInChildren<EyeFollower>();
      if (eyes != null) {
        eyes.lookAt = null;
      }
      var movementMonitor = this.GetComponentInChildren<AvatarMovementMonitor>();
      if (movementMonitor != null) {
        movementMonitor.lookAtTarget = null;
      }
    }
  }
}
