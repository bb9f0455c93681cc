namespace QuateVia.levelselector.map {
  using System.Collections.Generic;
  using QuateVia.game;
  using UnityEngine;

  /// <summary>
  /// Creates map pawns by their ids and places them on the grid.
  /// </summary>
  public abstract class MapPawnFactory : MonoBehaviour {
    public MapPawn pawnPrefab;

    /// <summary>
    /// Creates the level pawns of a saved level batch.
    /// </summary>
    public virtual List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<MouseClickedEvent> clickHandler) {
      var createdPawns = new List<MapPawn>();
      if (level.levelPawns != null) {
        foreach (var pawn in level.levelPawns) {
          var createdPawn = this.CreatePawn(pawn.id, grid, pawn.Coordinate, clickHandler);
          if (createdPawn != null) {
            createdPawns.Add(createdPawn);
          }
        }
      }
      return createdPawns;
    }

    /// <summary>
    /// Creates the pawn for the id, or returns null if this factory does not know the id.
    /// </summary>
    public abstract MapPawn CreatePawn<T>(T id);

    /// <summary>
    /// Creates the pawn for the id on the cell of the grid; clicks on it go to the click handler (if any).
    /// </summary>
    public MapPawn CreatePawn<T>(T id, Grid grid, Grid.Coordinate position, GameEventListener<MouseClickedEvent> clickHandler) {
      MapPawn pawn = this.CreatePawn(id);
      // Unknown id: nothing is placed, and the caller gets null.
      if (pawn == null) {
        return null;
      }

      // The grid is set before SetPosition so that the coordinate is resolved on this grid.
      pawn.Positioner.grid = grid;
      pawn.Positioner.SetPosition(position);
      // With a null handler, no click listener is added.
      if (clickHandler != null) {
        pawn.gameObject.AddEventListener(clickHandler);
      }
      return pawn;
    }

    /// <summary>
    /// Ids of the pawns that this factory creates.
    /// </summary>
    public virtual List<string> GetIds() {
      // By default there is one id, the name of pawnPrefab, so pawnPrefab must be assigned.
      return new List<string> { this.pawnPrefab.name };
    }
  }
}
