using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.treasure;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class CardTests : GameRun
    {
        // A map card is used once, in the map or the shop: it leaves the inventory, no other map card can be used until
        // the next level starts, and that level gets its effect (at most two distractors).
        [Fact]
        public void MapCardIsUsedOnceAndLimitsTheNextLevel()
        {
            Player player = ChooseNewPlayer();
            Card fewer = CardsMap.Instance.GetCard(CardShelf.Info("FewerDistractorsCard"));
            // The same card is given twice so one copy is left after use; the inventory counts
            // copies, not instances.
            CardShelf.Give(player, fewer, fewer);

            Assert.Equal(CardCategory.MAP, fewer.Category);
            Assert.True(fewer.Use());
            Assert.Single(CardShelf.Inventory(player).GetCardsOfCategory(CardCategory.MAP));
            // After one use no map card can be used, and the refused Use below leaves the
            // remaining copy in place.
            Assert.False(fewer.CanUse());
            Assert.False(fewer.Use());
            Assert.Single(CardShelf.Inventory(player).GetCardsOfCategory(CardCategory.MAP));

            ClassicGame game = ClassicLevel.Start();
            Assert.Equal(2, game.adaptation.MaxDistractors);
            // Starting the level takes the pending card action, which frees map cards again.
            Assert.Null(GameHandler.Instance.ActiveLevelCardAction);
            Assert.True(fewer.CanUse());
            for (int trial = 0; trial < 3; trial++)
            {
                // At least one distractor remains, and never more than the card's two.
                Assert.InRange(game.activeTrial.GetDistractors().Count, 1, 2);
                ClassicLevel.AnswerRight(game);
            }
        }

        // The in-game card bar shows the player's in-game cards. "Hide distractors" greys out a distractor a second after
        // each trial starts and lasts three trials; while in use its button is off and the same card type is refused, as
        // it is while paused; when every card is used up the bar hides.
        [Fact]
        public void InGameCardBarHidesDistractorsForThreeTrials()
        {
            Player player = ChooseNewPlayer();
            // Only the hide distractors card is an in-game card, so the bar holds a single holder.
            CardShelf.Give(player, CardsMap.Instance.GetCard(CardShelf.Info("HideDistractorsCard")), CardsMap.Instance.GetCard(CardShelf.Info("GiantCard")));

            ClassicGame game = ClassicLevel.Start();
            CardHolderPanel panel = game.levelCards.cardHolderPanel;
            CardIconHolder holder = panel.GetComponentInChildren<CardIconHolder>();
            Assert.Single(panel.GetComponentsInChildren<CardIconHolder>());
            Assert.Same(holder.Card.picture, holder.icon.sprite);
            Game.SetPaused(true, PauseCause.PauseMenu);
            // Cards are refused while paused; the pause must be lifted before the use below.
            Assert.False(panel.UseCard(holder));
            Game.SetPaused(false, PauseCause.PauseMenu);

            Assert.True(panel.UseCard(holder));
            // The card leaves the inventory when used, not when its three trials end.
            Assert.Empty(CardShelf.Inventory(player).GetCardsOfCategory(CardCategory.INGAME));
            Assert.False(holder.GetComponent<Button>().interactable);
            Assert.False(panel.UseCard(holder));
            for (int trial = 0; trial < 3; trial++)
            {
                Assert.True(holder.IsInUse);
                // The distractor is greyed a second after the trial starts; the extra tenth gives
                // the frame loop margin.
                PlayerLoop.RunSeconds(1.1f);
                BaseTrialObject[] hidden = game.trialItemFactory.activeTrialObjects.Where(o => o.ItemState == BaseTrialObject.TrialItemState.DISABLED).ToArray();
                Assert.Single(hidden);
                // The greyed item is never the target.
                Assert.False(hidden[0].Item.isTarget);
                ClassicLevel.AnswerRight(game);
            }
            Assert.True(holder.IsUsed);
            // The bar hides some time after the card ends, so the test waits for it, within a
            // limit of 200.
            Assert.True(RunUntil(() => !panel.gameObject.activeSelf, 200));
            Assert.All(game.trialItemFactory.activeTrialObjects, o => Assert.NotEqual(BaseTrialObject.TrialItemState.DISABLED, o.ItemState));
        }

        // The capital letters, magnifying glass and easy trials cards, used from the card bar in a level whose adaptation
        // has trial difficulties, upper-case and enlarge the item texts and give easy trials for three trials (the easy
        // trials card from the trial after the one it is used in); each is undone when it runs out. A level that allows
        // no cards (an assessment) shows no card bar.
        [Fact]
        public void InGameCardsChangeTheTrialsUntilTheyRunOut()
        {
            Player player = ChooseNewPlayer();
            CardShelf.Give(player, CardsMap.Instance.GetCard(CardShelf.Info("CapitalLettersCard")),
                CardsMap.Instance.GetCard(CardShelf.Info("MagnifyingGlassCard")), CardsMap.Instance.GetCard(CardShelf.Info("EasyTrialsCard")));
            ClassicGame game = ClassicLevel.Start(Level("Letters:Letters2"));
            CardHolderPanel panel = game.levelCards.cardHolderPanel;
            // Read before any card is used; the enlarged size and its undoing are checked against
            // it.
            float size = game.trialItemFactory.activeTrialObjects[0].text.fontSize;
            // Count calls UseCard once per holder, so this uses every card and expects all three
            // to be accepted.
            Assert.Equal(3, panel.GetComponentsInChildren<CardIconHolder>().Count(holder => panel.UseCard(holder)));
            for (int trial = 0; trial < 5; trial++)
            {
                // One frame lets the new trial's texts take the active cards' changes.
                PlayerLoop.RunFrame();
                Assert.All(game.trialItemFactory.activeTrialObjects, o =>
                    Assert.Equal((trial < 3, trial < 3 ? size * 1.5f : size), (o.text.text.All(char.IsUpper), o.text.fontSize)));
                // EASY is expected through index 3, one trial past the text cards, since the easy
                // trials card counts from the trial after its use.
                Assert.Equal(trial < 4 ? TrialDifficulty.EASY : TrialDifficulty.DEFAULT, game.adaptation.PreferredTrialDifficulty);
                ClassicLevel.AnswerRight(game);
            }
            // Inactive holders are included, since the bar may already be hidden.
            Assert.All(panel.GetComponentsInChildren<CardIconHolder>(true), holder => Assert.True(holder.IsUsed));
            while (!game.levelEnded)
                ClassicLevel.AnswerRight(game);
            // Unity's equality makes a destroyed game compare to null; the next level must not
            // start before this one is gone.
            Assert.True(RunUntil(() => game == null));

            CardShelf.Give(player, CardsMap.Instance.GetCard(CardShelf.Info("CapitalLettersCard")));
            // Copied so the assessment intention does not change the shared level definition.
            GameLevel assessment = Level("Games:ClassicGame").DeepCopy();
            assessment.settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
            // A capital letters card is owned, yet an assessment gets no card bar.
            Assert.Null(ClassicLevel.Start(assessment).levelCards.cardHolderPanel);
        }

        // The inventory keeps each card as a record of its category, features, permanence and price, and reads them back
        // with the player. A coins card gives coins when used and is gone; a colour card is used when acquired: its
        // colour is unlocked (with the reward effect in its colour) and it stays, hidden, owned once.
        [Fact]
        public void CardRecordsAreReadBackAndCoinsAndColourCardsDoTheirWork()
        {
            Player player = ChooseNewPlayer();
            Card coins = CardsMap.Instance.GetCard(CardShelf.Info("CoinsCard"));
            Card hair = ColorsMap.Instance.CreateCardInstance(ColorsMap.GetCardInfo(ColorsMap.Instance.GetColorCardInfo(1001)));
            Card cap = CardsMap.Instance.GetCard(CardShelf.Info("CapCard"));
            // Duplicates show which records stack: a second coins card stays after one is used,
            // while the cap and the colour card are held once.
            CardShelf.Give(player, coins, coins, CardsMap.Instance.GetCard(CardShelf.Info("MagnifyingGlassCard")),
                CardsMap.Instance.GetCard(CardShelf.Info("FewerDistractorsCard")), cap, cap, hair, hair);

            Assert.True(player.avatarColors.IsHairColorUnlocked(1001));
            // The unlock effect exists only because acquiring the colour card used it.
            ColorUnlockEffectUGUI effect = Object.FindObjectOfType<ColorUnlockEffectUGUI>();
            Assert.Equal(ColorsMap.Instance.GetColor(1001), effect.Color);
            Assert.Equal(effect.Color, effect.coloredImages[0].color);

            int coinCount = player.progress.CoinCount;
            Assert.True(coins.Use());
            // The gain lies between the converted prices 5 and 50.
            Assert.InRange(player.progress.CoinCount - coinCount, ShopContents.ConvertCardPrice(5), ShopContents.ConvertCardPrice(50));
            // Taken again so the read-back is compared with the count that includes the card's
            // coins.
            coinCount = player.progress.CoinCount;

            Player loaded = CardShelf.ReadBack(player);
            PlayerInventory inventory = CardShelf.Inventory(loaded);
            // Cards read back in the order they were first given.
            Assert.Equal(new[] { "CoinsCard", "MagnifyingGlassCard", "FewerDistractorsCard", "CapCard", hair.name },
                inventory.GetCardList().Select(c => c.name));
            Assert.Single(inventory.GetCardsOfCategory(CardCategory.INVENTORY));
            Assert.Single(inventory.GetCardsOfCategory(CardCategory.MAP));
            CardInfo magnifier = inventory.GetCardsOfCategory(CardCategory.INGAME).Single();
            Assert.Equal(CardShelf.Info("MagnifyingGlassCard").features, magnifier.features);
            Assert.Equal(CardShelf.Info("MagnifyingGlassCard").price, magnifier.price);
            Assert.False(magnifier.IsPermanent());
            Assert.Equal(CardPermanentType.PERMANENT, inventory.GetCardsOfCategory(CardCategory.WEARABLE).Single().cardPermanentType);
            Assert.Equal(CardPermanentType.PERMANENT_HIDDEN, inventory.GetCardsOfCategory(CardCategory.USE_ON_ACQUIRE).Single().cardPermanentType);
            Assert.Equal(coinCount, loaded.progress.CoinCount);
            Assert.True(loaded.avatarColors.IsHairColorUnlocked(1001));
        }

        // The treasure chest opened by a click gives its cards once: the cards it always holds and random ones of the
        // catalogue up to its count, a colour card among them unlocking its colour. Opening it again gives nothing; it
        // closes after its show time.
        [Fact]
        public void TreasureChestGivesItsCardsOnceAndAColourCardUnlocksItsColour()
        {
            Player player = ChooseNewPlayer();
            var cards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            TreasureChest chest = SceneObject<TreasureChest>("Chest", c =>
            {
                // With one predetermined card and a total one above the catalogue size, the random
                // cards are expected to be the whole catalogue, so the coins card is owned twice
                // and every colour unlocked.
                c.contents = new TreasureContents { predeterminedCards = new[] { CardsMap.Instance.GetCard(CardShelf.Info("CoinsCard")) }, totalCards = cards.Count + 1 };
                c.closedChest = new GameObject("Closed");
                c.openedChest = new GameObject("Opened");
            });
            ChestClicked lid = SceneObject<ChestClicked>("Lid", null, chest.transform);
            int closed = 0;
            // Counts closes, so the test can check the chest closes exactly once.
            chest.ClosedListeners += c => closed++;

            lid.OnClick();
            Assert.True(chest.openedChest.activeSelf);
            Assert.False(chest.closedChest.activeSelf);
            List<CardInfo> owned = CardShelf.Inventory(player).GetCardList();
            Assert.Equal(cards.Count + 1, owned.Count);
            Assert.Equal(2, owned.Count(c => c.name == "CoinsCard"));
            foreach (ColorCardInfo colour in ColorsMap.Instance.GetColors(ColorUnlockType.Hair, false))
                Assert.True(player.avatarColors.IsHairColorUnlocked(colour.prefabID));
            foreach (ColorCardInfo colour in ColorsMap.Instance.GetColors(ColorUnlockType.Clothes, false))
                Assert.True(player.avatarColors.IsClothesColorUnlocked(colour.prefabID));
            Assert.Equal(4, owned.Count(c => c.cardPermanentType == CardPermanentType.PERMANENT_HIDDEN));

            // A second opening adds nothing.
            chest.GiveCards();
            Assert.Equal(cards.Count + 1, CardShelf.Inventory(player).GetCardList().Count);
            // The tenth of a second past showTime gives the frame loop margin.
            PlayerLoop.RunSeconds(chest.showTime + 0.1f);
            Assert.Equal(1, closed);
            // The colour unlocked by the chest survives a save and reload.
            Assert.True(CardShelf.ReadBack(player).avatarColors.IsClothesColorUnlocked(2002));
        }
    }
}
