/*
 * Checks that the catalogues of stickers, colours, cards and wearable items load and answer
 * lookups. Unknown ids give an ArgumentException or null. A second test plays one trial of a
 * letters level in a scene that a hook fills, then pauses through the exit button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.scorebar;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class ResourcesTests : GameRun
    {
        [Fact]
        public void CataloguesLoadThroughTheirOwnClasses()
        {

            // Sticker 3 costs 20, and the unknown id 99 throws.
            Assert.Equal(20, StickersMap.Instance.GetStickerInfo(3).price);
            Assert.True(StickersMap.Instance.ContainsSprite("stickers/Cat"));
            Assert.Throws<ArgumentException>(() => StickersMap.Instance.GetStickerInfo(99));

            // The colour is found by its packed value. Its red channel 0xE0 gives 224/255, about
            // 0.878, compared to three decimals.
            int red = ColorsMap.Instance.FindColorID(0xFFE04040);
            Assert.Equal(1001, red);
            Assert.Equal(0xE0 / 255f, ColorsMap.Instance.GetColor(red).r, 3);
            // The colour's card unlocks hair colour. The card instance carries that colour as its
            // prefab id and icon colour.
            CardInfo redInfo = ColorsMap.GetCardInfo(ColorsMap.Instance.GetColorCardInfo(red));
            Assert.Equal(CardFeature.AvatarColorUnlock | CardFeature.AvatarHair, redInfo.features);
            Card redCard = ColorsMap.Instance.CreateCardInstance(redInfo);
            Assert.IsType<HairColorUnlock>(redCard.CardBehaviour);
            Assert.Equal(red, redCard.prefabID);
            Assert.Equal(ColorsMap.Instance.GetColor(red), redCard.GetComponent<CardIconColor>().iconColor);
            Assert.Contains(ColorsMap.Instance.GetColors(ColorUnlockType.Clothes, false), c => c.rewardColor);
            Assert.Throws<ArgumentException>(() => ColorsMap.Instance.GetColorCardInfo(99));
            // A new ColorsMap with no file read holds no colours and answers false instead of
            // throwing.
            Assert.False(new ColorsMap().ColorExists(red)); // no file read: no colours, no throw

            var cards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            CardInfo magnifier = cards.Single(c => c.name == "MagnifyingGlassCard");
            // Colour cards appear in the general card list next to ordinary cards.
            Assert.Contains(cards, c => c.prefabID == red);
            Card card = CardsMap.Instance.GetCard(magnifier);
            Assert.IsType<MagnifyingGlassCardBehaviour>(card.CardBehaviour);
            Assert.Equal(CardCategory.INGAME, card.Category);
            Assert.Equal(magnifier.price, card.price);
            // An instantiated copy of the cap card carries one item definition, for the hat slot.
            Card capCard = UnityEngine.Object.Instantiate(CardsMap.Instance.GetCard(cards.Single(c => c.name == "CapCard")));
            Assert.Equal(AvatarSlot.hat, ((WearableItemCard)capCard.CardBehaviour).itemDefinitions.Single().slot);
            Assert.Throws<ArgumentException>(() => CardsMap.Instance.GetCard(new CardInfo { prefabID = 99 }));

            Assert.Equal(AvatarSlot.hat, WearableItems.Instance.GetPrefab(7).GetComponent<WearableItem>().slot);
            Assert.Equal(AvatarSlot.pants, WearableItems.Instance.GetPrefab(6).GetComponent<WearableItem>().hideSlots);
            Assert.Null(WearableItems.Instance.GetPrefab(99));
        }

        [Fact]
        public void TrialGameStartsFromTheCatalogueAndPlaysATrial()
        {
            // The scene hook adds an orthographic camera and the game controller with ClassicGame
            // before the level runs.
            GameRun.ChooseNewPlayer();
            ClassicGame game = null;
            GameRun.StartLevel(GameRun.Level("Letters:Letters2"), scene =>
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                camera.orthographic = true;
                camera.orthographicSize = 1;
                camera.transform.position = new Vector3(0, 0, -10);
                var controller = new GameObject("GameController") { tag = "GameController" };
                controller.AddComponent<SpriteItemFactory>();
                game = controller.AddComponent<ClassicGame>();
            });
            Assert.True(GameRun.RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
            Trial first = game.activeTrial;
            // Clicking the target answer moves on to a new active trial, scores 1 and leaves
            // highlights.
            GameRun.Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);

            Assert.True(GameRun.RunUntil(() => game.activeTrial != first && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
            Assert.Equal(1, UnityEngine.Object.FindObjectOfType<ScoreBarRadial>().GetScore());
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Highlight>());

            // the exit button's own wiring pauses the level
            Assert.True(SimulatedInput.ClickUI(GameObject.Find("LevelExitButton(Clone)")));
            Assert.True(Game.Paused);
            // Unpaused with the system cause so later tests do not start paused.
            Game.SetPaused(false, PauseCause.SYSTEM);
        }
    }
}
