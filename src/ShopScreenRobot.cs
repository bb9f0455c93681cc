/*
 * Automated shop tester. Once enabled, it waits for the shop cards to load, then keeps clicking
 * random clickable elements until disabled. It sometimes clicks twice on consecutive frames and
 * pauses up to half a second between rounds.
 */
using System.Collections;
using UnityEngine;

public class ShopScreenRobot : Robot
{
    public ShopScreen shop;

    public void OnEnable()
    {
        StartCoroutine(RunRobot());
    }

    private IEnumerator WaitForInventoryToLoad()
    {
        // wait for a while for inventory to load
        if (shop.cardSelector.ShopCards.currentCards == null || shop.cardSelector.ShopCards.currentCards.Count == 0)
        {
            bool readyToShop = false;
            shop.cardSelector.ShopCards.ShopCardsChangedListeners += (cards) =>
            {
                readyToShop = true;
            };
            // Gives up after about 100 frames without a ShopCardsChanged event and logs an error.
            // RunRobot then starts clicking anyway.
            for (long i = 0; !readyToShop; i++)
            {
                if (i > 100)
                {
                    Debug.LogError("Shop inventory loading timed out.");
                    yield break;
                }

                yield return null;
            }
        }
    }

    public IEnumerator RunRobot()
    {
        yield return StartCoroutine(WaitForInventoryToLoad());

        while (enabled)
        {
            ClickRandomClickable();

            // About one round in ten adds a second click on the next frame.
            if (Random.Range(0.0f, 1.0f) < 0.1f)
            {
                yield return null;
                ClickRandomClickable();
            }

            yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));
        }
    }
}
