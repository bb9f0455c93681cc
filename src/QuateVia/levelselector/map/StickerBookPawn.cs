namespace QuateVia.levelselector.map {
  /// <summary>
  /// Pawn that opens the sticker book.
  /// </summary>
  public class StickerBookPawn : MapSpritePawn {
    /// <summary>
    /// Only switches module; nothing from the pawn is passed on.
    /// </summary>
    public override void Activate() {
      Game.Instance.ActivateModule(SceneName.Stickerbook);
    }
  }
}
