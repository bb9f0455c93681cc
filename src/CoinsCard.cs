/*
 * Grants a random number of coins shaped by distributionCurve, converted through
 * ShopContents.ConvertCardPrice and then added to the player's coin count.
 */
using QuateVia.player;
using UnityEngine;

public class CoinsCard : InventoryCardBehaviour
{
    public AnimationCurve distributionCurve;
    public int minCoins = 5;
    public int maxCoins = 100;

    public override bool CanUse()
    {
        return true;
    }

    public override bool Use()
    {
        float rnd = UnityEngine.Random.value;
        float result = distributionCurve.Evaluate(rnd);
        // The curve output is mapped linearly between the bounds, for example 0.5 gives 5 + 0.5 *
        // 95 = 52.5 and the cast truncates it to 52.
        int coins = (int) (minCoins + result * (maxCoins - minCoins));
        int converted = ShopContents.ConvertCardPrice(coins);
        PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(converted);
        return true;

    }
}
