using System.Collections.Generic;
using QuateVia.avatar.items;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class PlayerInventoryTests
    {
        static Card CardPrefab<T>(string name, int prefabID) where T : BaseCardBehaviour
        {
            var go = new GameObject(name);
            go.AddComponent<T>();
            var card = go.GetComponent<Card>();
            card.prefabID = prefabID;
            card.price = 10;
            return card;
        }

        [Fact]
        public void ShopPurchasesAreCountedAndPermanentCardsOwnedOnce()
        {
            UnityEngine.StandIn.PlayerLoop.Reset();
            Card coins = CardPrefab<CoinsCard>("CoinsCard", 7);
            Card hat = CardPrefab<WearableItemCard>("TopHat", 9);
            hat.GetComponent<WearableItemCard>().itemDefinitions = new List<WearableItem>();

            var inventory = new PlayerInventory();
            Assert.True(inventory.AddCard(coins));
            Assert.True(inventory.AddCard(coins));
            Assert.True(inventory.AddCard(hat));
            Assert.False(inventory.AddCard(hat));

            Assert.Equal(3, inventory.GetCardList().Count);
            Assert.Equal(2, inventory.GetCardsOfCategory(CardCategory.INVENTORY).Count);
            CardInfo hatInfo = inventory.GetCardsOfCategory(CardCategory.WEARABLE)[0];
            Assert.Equal(9, hatInfo.prefabID);
            Assert.Equal("TopHat", hatInfo.name);
            Assert.Equal(CardPermanentType.PERMANENT, hatInfo.cardPermanentType);

            Assert.True(inventory.RemoveCard(coins));
            Assert.Single(inventory.GetCardsOfCategory(CardCategory.INVENTORY));
        }
    }
}
