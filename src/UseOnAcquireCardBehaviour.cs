/// <summary>
/// Gives every derived card the USE_ON_ACQUIRE category.
/// </summary>
public abstract class UseOnAcquireCardBehaviour : BaseCardBehaviour {

    public override CardCategory GetCategory() {
        return CardCategory.USE_ON_ACQUIRE;
    }
}
