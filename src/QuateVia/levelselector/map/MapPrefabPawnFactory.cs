namespace QuateVia.levelselector.map {
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Creates pawns from a list of prefabs; a pawn's id is the name of its prefab
  /// (e.g. the shop pawns, the decorators, the sticker book pawn and the treasure chests).
  /// </summary>
  public class MapPrefabPawnFactory : MapPawnFactory {
    public List<MapPawn> pawnPrefabs = new List<MapPawn>();

    public override MapPawn CreatePawn<T>(T id) {
      // Ids are matched by ToString, so string ids and other id types match prefab names alike.
      string pawnId = id.ToString();
      // The first prefab with the name wins; later duplicates are never used.
      MapPawn prefab = this.pawnPrefabs.Find(p => p.name == pawnId);
      if (prefab == null) {
        return null;
      }

      MapPawn pawn = Instantiate(prefab);
      // Instantiate appends "(Clone)". Renaming keeps the pawn's name equal to its id.
      pawn.name = pawnId;
      return pawn;
    }

    public override List<string> GetIds() {
      return this.pawnPrefabs.Select(p => p.name).ToList();
    }
  }
}
