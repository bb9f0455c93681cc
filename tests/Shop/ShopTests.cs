using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class ShopTests : GameRun
    {
        // The shop shows the cards for sale with their prices, greyed when too dear and tinted in a colour card's colour.
        // A card chosen and bought costs its price, goes into the inventory and is saved; a permanent card is then sold
        // out. A card dearer than the player's coins can't be bought, neither by the buy button nor by a shift-click.
        [Fact]
        public void ShopSellsCardsForCoinsAndRefusesTooDearOnes()
        {
            Player player = ChooseNewPlayer();
            // 85 coins: the shift-clicked coins card costs 10 (to 75), the magnifier 20 (to 55)
            // and the cap 50 (to 5).
            player.progress.ChangeCoinCount(85);
            ShopScene scene = ShopScene.Open(Resources.Load<ShopInventory>("shop/ShopInventory"));
            ShopCard magnifier = scene.Card("MagnifyingGlassCard"), cap = scene.Card("CapCard");
            ShopCard red = scene.Card("Color#FFE04040");
            Assert.Null(scene.Card("Color#FF4060E0")); // a reward colour is not for sale
            // The price is shown on the Silver label.
            Assert.Equal("20", magnifier.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.name == "Silver").text);
            Assert.False(magnifier.TooExpensive);
            Image icon = red.GetComponentsInChildren<Image>().Single(i => i.name == "Icon");
            Assert.Equal(ColorsMap.Instance.GetColor(1001), icon.color);
            Assert.EndsWith("HairColorDetail", icon.transform.GetChild(0).GetComponent<Image>().sprite.name);
            Assert.False(magnifier.GetComponentsInChildren<Image>(true).Single(i => i.name == "CardDetail").gameObject.activeSelf);

            SimulatedInput.PressKey(KeyCode.LeftShift); // a shift-click buys at once
            // A frame so the key press is seen before the click.
            PlayerLoop.RunFrame();
            scene.Card("CoinsCard").button.Press();
            Assert.Equal(75, player.progress.CoinCount);
            // A shift-click buys without selecting the card.
            Assert.Null(scene.selector.SelectedShopCard);
            SimulatedInput.ReleaseKey(KeyCode.LeftShift);
            PlayerLoop.RunFrame();

            magnifier.button.Press();
            PlayerLoop.Run(2);
            Assert.Same(magnifier, scene.selector.SelectedShopCard);
            Button buy = scene.selector.GetComponentsInChildren<Button>().Single(b => b.name == "BuyButton");
            Assert.True(buy.interactable);
            buy.Press();
            PlayerLoop.Run(2);
            Assert.Equal(55, player.progress.CoinCount);
            // Only the magnifier is INGAME; the coins card bought before is of another category.
            Assert.Single(CardShelf.Inventory(player).GetCardsOfCategory(CardCategory.INGAME));
            // The 55 coins left still cover the cap.
            Assert.False(cap.TooExpensive);

            cap.button.Press();
            PlayerLoop.Run(2);
            buy.Press();
            PlayerLoop.Run(2);
            Assert.True(cap.SoldOut);
            // With 5 coins left the 20-coin magnifier is too dear, and its price tag takes the
            // expensive colour.
            Assert.Equal(ShopCard.PRICETAG_EXPENSIVE_COLOR, magnifier.GetComponentsInChildren<Image>().Single(i => i.name == "PriceTag").color);
            Assert.True(magnifier.TooExpensive);

            magnifier.button.Press();
            PlayerLoop.Run(2);
            // Neither the disabled buy button nor the shift-click that follows spends anything:
            // coins stay at 5.
            Assert.False(buy.interactable);
            buy.Press();
            SimulatedInput.PressKey(KeyCode.LeftShift);
            PlayerLoop.RunFrame();
            magnifier.button.Press();
            SimulatedInput.ReleaseKey(KeyCode.LeftShift);
            PlayerLoop.Run(2);
            Assert.Equal(5, player.progress.CoinCount);
            // The save holds the coins and the three cards in the order they were bought.
            Player saved = CardShelf.ReadBack(player);
            Assert.Equal(5, saved.progress.CoinCount);
            Assert.Equal(new[] { "CoinsCard", "MagnifyingGlassCard", "CapCard" }, CardShelf.Inventory(saved).GetCardList().Select(c => c.name));
        }

        // A shelf wider than its view shows the right scroll button, not the left; the right button scrolls the shelf to its
        // end, where the buttons swap, and the target the avatar walks to follows the scroll.
        [Fact]
        public void ScrollButtonsScrollTheShelfAndTheAvatarFollows()
        {
            ChooseNewPlayer();
            AvatarSyncWithScrollBar sync = ShopScene.Open(Resources.Load<ShopInventory>("shop/ShopInventory")).shelf.avatarSync;
            ShopButtonScroll buttons = sync.scrollButtons;
            // Whether the shelf can scroll is known only after layout, so this waits for
            // canScroll.
            Assert.True(RunUntil(() => sync.canScroll, 5));
            Assert.Equal((false, true), (buttons.leftButton.activeSelf, buttons.rightButton.activeSelf));
            float target = sync.avatar.targetPosition.x;

            buttons.rightButton.GetComponent<Button>().Press();
            // The right button hides once the shelf reaches its end.
            Assert.True(RunUntil(() => !buttons.rightButton.activeSelf, 120));
            Assert.True(buttons.leftButton.activeSelf);
            // One more frame lets the avatar's target pick up the new scroll position.
            PlayerLoop.RunFrame();
            Assert.True(sync.avatar.targetPosition.x > target);
        }

        // The map advances a shop's progress when it places the shop (kept with the player's progress); the shop, opened
        // again with the progress read back, offers more of its cards than before, the earlier ones among them.
        [Fact]
        public void ShopOffersMoreCardsAsItsProgressIsReadBack()
        {
            Player player = ChooseNewPlayer();
            ShopInventory cardShop = Resources.Load<ShopInventory>("shop/CardShop");
            ShopScene scene = ShopScene.Open(cardShop);
            List<string> offered = scene.shelf.currentCards.Select(c => c.name).ToList();
            // Leaves the shop, so it can be opened again below.
            Assert.True(scene.shop.ExitModule());
            PlayerLoop.Run(2);

            ShopInventory.AdvanceShopProgress("CardShop");
            ShopInventory.AdvanceShopProgress("CardShop");
            // Read back from the save, so the progress of 2 comes from what was stored, not from
            // memory.
            PlayerHandler.CurrentPlayer = CardShelf.ReadBack(player);
            Assert.Equal(2, ShopInventory.GetShopProgress("CardShop"));
            scene = ShopScene.Open(cardShop);
            List<string> offeredNow = scene.shelf.currentCards.Select(c => c.name).ToList();
            Assert.True(offeredNow.Count > offered.Count, string.Join(",", offered) + " / " + string.Join(",", offeredNow));
            // Every card offered before is still offered.
            Assert.Subset(new HashSet<string>(offeredNow), new HashSet<string>(offered));
        }

        // The HUD shows the inventory button only while the player has cards to use. The inventory lists them, a card
        // twice with its count; the chosen coins card flips and is used, leaving one. A colour bought in the shop is
        // unlocked with its reward effect, which pops up in the colour and flies to the avatar button.
        [Fact]
        public void InventoryPanelUsesACardAndHudButtonsFollowTheInventory()
        {
            Player player = ChooseNewPlayer();
            ShopScene scene = ShopScene.Open(Resources.Load<ShopInventory>("shop/ShopInventory"));
            GameObject inventoryButton = scene.shop.inventoryButton.gameObject, avatarButton = scene.shop.avatarButton.gameObject;
            // No cards yet, so no inventory button.
            Assert.False(inventoryButton.activeSelf);
            Assert.True(avatarButton.activeSelf); // the default colours are the player's
            Assert.True(scene.shop.exitButton.activeSelf);

            Card coins = CardsMap.Instance.GetCard(CardShelf.Info("CoinsCard"));
            // Two of the same card make one cell with a count of 2.
            CardShelf.Give(player, coins, coins);
            AvatarButtonManager.UpdateButtonsAvailability();
            Assert.True(inventoryButton.activeSelf);
            scene.shop.inventoryButton.Press();
            Assert.True(scene.activator.IsInventoryOpen);
            Assert.False(scene.activator.module.activeSelf);
            Assert.True(inventoryButton.transform.Find("Highlight").gameObject.activeSelf);
            QuateVia.InventoryItem cell = scene.inventory.Contents.currentItems.Single();
            Assert.Equal("2", cell.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.transform.parent.name == "Count").text);
            Assert.Same(cell, scene.inventory.SelectedItem);
            Assert.Equal(coins.TranslatedTitle, scene.inventory.selectedCard.header.text);
            Assert.True(scene.inventory.selectedCard.EnableSelecting);

            int coinCount = player.progress.CoinCount;
            scene.inventory.selectedCard.UseButton.GetComponent<Button>().Press();
            Assert.True(RunUntil(() => !scene.inventory.AnimatingCard, 300));
            // Using one leaves a single card, so the count label hides.
            Assert.True(player.progress.CoinCount > coinCount);
            Assert.False(scene.inventory.Contents.currentItems.Single().GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Single(t => t.transform.parent.name == "Count").transform.parent.gameObject.activeSelf);
            Assert.Single(CardShelf.Inventory(player).GetCardList());

            scene.activator.exitButton.GetComponent<Button>().Press();
            Assert.False(scene.activator.IsInventoryOpen);
            Assert.True(scene.activator.module.activeSelf);
            Assert.False(inventoryButton.transform.Find("Highlight").gameObject.activeSelf);

            // Coins for the colour card.
            player.progress.ChangeCoinCount(30);
            ShopCard red = scene.Card("Color#FFE04040");
            red.button.Press();
            PlayerLoop.Run(2);
            scene.selector.GetComponentsInChildren<Button>().Single(b => b.name == "BuyButton").Press();
            // 1001 is the colour whose tint the card's shelf icon showed.
            Assert.True(player.avatarColors.IsHairColorUnlocked(1001));
            ColorUnlockEffectUGUI effect = Object.FindObjectOfType<ColorUnlockEffectUGUI>();
            Assert.Equal(ColorsMap.Instance.GetColor(1001), effect.coloredImages[0].color);
            Transform panel = effect.transform.GetChild(0);
            float distance = Vector3.Distance(panel.position, avatarButton.transform.position);
            // After 0.9 s the panel has popped up; by 1.2 s it has covered over half the way to
            // the avatar button; by 1.7 s the effect is destroyed.
            PlayerLoop.RunSeconds(0.9f);
            Assert.NotEqual(Vector3.zero, panel.localScale);
            PlayerLoop.RunSeconds(0.3f);
            Assert.True(Vector3.Distance(panel.position, avatarButton.transform.position) < distance / 2);
            PlayerLoop.RunSeconds(0.5f);
            Assert.True(effect == null);
        }

        // The "adopt players" button (taking the device's local players into an online account) is hidden when the game
        // is played offline or by a local user, and shown to an online user while the device has unregistered players.
        [Fact]
        public void AdoptPlayersButtonIsShownToAnOnlineUserWithLocalPlayers()
        {
            RegisterLocalPlayer("Aino");
            GameObject adopt = new GameObject("AdoptButton");
            // Kept and restored in finally, so other tests keep their setting.
            bool useServers = GameSettings.useServers;
            try
            {
                foreach (bool online in new[] { false, true })
                {
                    GameSettings.useServers = online;
                    LocalUser.isLocal = !online;
                    // Each pass starts the button in the opposite state, so the assert shows the
                    // new component changed it.
                    adopt.SetActive(!online);
                    // A new component on each pass, which must set the button for the current
                    // mode.
                    SceneObject<AdoptButtonVisibility>("PlayerSelectorButtons", b => b.adoptButton = adopt);
                    Assert.Equal(online, adopt.activeSelf);
                }
            }
            finally
            {
                GameSettings.useServers = useServers;
                LocalUser.isLocal = true;
            }
        }
    }
}
