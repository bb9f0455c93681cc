namespace QuateVia.levelselector.map {
  using System.Collections.Generic;

  /// <summary>
  /// A fading set of pawns (the levels, decorators or other pawns of a level batch).
  /// </summary>
  public class MapPawnContainer : MapObjectContainer<MapPawn> {
    /// <summary>
    /// This is the live list, so callers that remove pawns from it change the container.
    /// </summary>
    public IList<MapPawn> Pawns {
      get { return this.containerObjects; }
    }

    public void AddPawn(MapPawn pawn) {
      this.AddObject(pawn);
    }

    /// <summary>
    /// Each pawn keeps its own alpha.
    /// </summary>
    protected override float GetAlpha(MapPawn pawn) {
      return pawn.Alpha;
    }

    protected override void SetAlpha(MapPawn pawn, float alpha) {
      pawn.Alpha = alpha;
    }
  }
}
