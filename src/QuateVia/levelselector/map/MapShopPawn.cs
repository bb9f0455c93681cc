namespace QuateVia.levelselector.map {
  /// <summary>
  /// Pawn that opens the shop with its inventory.
  /// </summary>
  public class MapShopPawn : MapSpritePawn {
    public ShopInventory shopInventoryPrefab;

    public override void Activate() {
      // The shop screen reads this static field, so set it before activating the module.
      ShopScreen.shopInventory = this.shopInventoryPrefab;
      Game.Instance.ActivateModule(SceneName.ShopModule);
    }
  }
}
