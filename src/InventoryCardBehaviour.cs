/// <summary>
/// Marks every derived card as an inventory card through its category.
/// </summary>
public abstract class InventoryCardBehaviour : BaseCardBehaviour {

    public override CardCategory GetCategory() {
        return CardCategory.INVENTORY;
    }
}
