namespace QuateVia.levelselector.map {
  /// <summary>
  /// A path that the player walks along (the other paths of a level batch are drawn lines).
  /// </summary>
  public class FootstepPath : MapPath {
  }
}
