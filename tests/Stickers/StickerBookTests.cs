/*
 * Builds the sticker book scene in code and tests the sticker shop and page. OpenStickerBook
 * registers the scene builder, clicks the book button that loads the scene, and waits until the
 * module accepts input. Buying a sticker takes its price in coins and leaves it pending in the buy
 * panel. Pressing it then places it on the page, where dragging moves it and keeps it within the
 * page's 800 by 600 area. After the module exits, the saved progress is read back and the book is
 * opened again to check the sticker's place. ShopSticker finds shelf stickers by ID, and Drag
 * sends one drag gesture.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    public class StickerBookTests : GameRun
    {
        // What the sticker book's scene holds: the book's pages with their sticker containers and page buttons, the
        // new-page price tag, the sticker shop with its shelf and buy panel, and the book module on the GameController.
        static StickerBookModule OpenStickerBook()
        {
            // Stays null until the scene loads, so the wait below checks for null before reading
            // AllowInputs.
            StickerBookModule book = null;
            // Registered before the button click that loads the Stickerbook scene, so the builder
            // runs on that load.
            WhenSceneLoads(SceneName.Stickerbook.ToString(), scene =>
            {
                MainCamera();
                GameObject page = new GameObject("Page", typeof(RectTransform));
                ((RectTransform)page.transform).sizeDelta = new Vector2(800, 600);
                book = SceneObject<StickerBookModule>("StickerBook", b =>
                {
                    b.tag = "GameController";
                    b.exitButton = new GameObject("ExitButton");
                    b.backgroundTextures = new List<Texture2D> { new Texture2D(4, 4) { name = "Meadow" }, new Texture2D(4, 4) { name = "Sea" } };
                    b.stickerPrefab = Resources.Load<GameObject>("stickers/Sticker");
                    b.stickerObjectContainer = Child(page, "Stickers").transform;
                    ((RectTransform)b.stickerObjectContainer).sizeDelta = new Vector2(800, 600);
                    b.pageBackground = page.AddComponent<MeshRenderer>();
                    b.newPagePriceTag = Child(page, "NewPagePrice");
                    b.newPagePriceTag.AddComponent<Image>();
                    Add<CoinCounterNew>(b.newPagePriceTag, "Coins");
                    b.nextBackgroundImage = Add<RawImage>(page, "NextBackground");
                    b.newPageButton = Add<Button>(page, "NewPage");
                    b.nextPageButton = Add<Button>(page, "NextPage");
                    b.previousPageButton = Add<Button>(page, "PreviousPage");
                    b.frontPage = Child(page, "FrontPage");
                    b.frontPage.AddComponent<Animator>();
                    // The front page starts inactive.
                    b.frontPage.SetActive(false);
                    b.backPage = Child(page, "BackPage");
                    b.dummyPage = Child(page, "DummyPage");
                    b.frontPageBackground = Child(b.frontPage, "Background").AddComponent<MeshRenderer>();
                    b.frontPageStickerContainer = Child(b.frontPage, "Stickers").transform;
                    b.smokeEffect = Child(page, "Smoke").AddComponent<ParticleSystem>();
                    b.cameraStartPos = new GameObject("CameraStart").transform;
                    b.stickerShop = SceneObject<StickerShop>("StickerShop", s =>
                    {
                        s.mainModule = b;
                        s.stickerContainer = Add<GridLayoutGroup>(s.gameObject, "Shelf");
                        s.stickerContainer.gameObject.AddComponent<ContentSizeFitter>();
                        // The shop shelf uses the same sticker prefab as the page.
                        s.stickerObjectPrefab = Resources.Load<GameObject>("stickers/Sticker");
                        s.shopRelated = new[] { Child(s.gameObject, "ShopPanel") };
                        s.deskRelated = new[] { Child(s.gameObject, "Desk") };
                        s.stickerbuyPanel = (RectTransform)Child(s.gameObject, "BuyPanel").transform;
                        s.toggleShopButton = Add<Button>(s.gameObject, "ShopButton");
                        s.scrollPanel = Add<ScrollRect>(s.gameObject, "Scroll");
                    });
                });
            });
            // Clicking the book button starts the scene load; the module then needs up to 300 to
            // allow input.
            new GameObject("StickerBookButton").AddComponent<StickerBookButton>().OnClick();
            Assert.True(RunUntil(() => book != null && book.AllowInputs, 300));
            return book;
        }

        static StickerObject ShopSticker(StickerBookModule book, int id)
        {
            // Single throws if the shelf holds no sticker with that ID, or more than one.
            return book.stickerShop.stickerContainer.GetComponentsInChildren<StickerObject>().Single(s => s.StickerID == id);
        }

        static void Drag(StickerObject sticker, Vector2 from, Vector2 to)
        {
            // One event object carries the gesture: begin at from, then drag and end at to, with
            // no frames run in between.
            var data = new PointerEventData(EventSystem.current) { position = from };
            ExecuteEvents.Execute(sticker.gameObject, data, ExecuteEvents.beginDragHandler);
            data.position = to;
            ExecuteEvents.Execute(sticker.gameObject, data, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(sticker.gameObject, data, ExecuteEvents.endDragHandler);
        }

        // A sticker bought in the shop appears in a puff of smoke and is placed on the page with a click; dragged, it stays
        // where it is dropped (kept within the page). The book is saved and, opened again, shows the sticker where it was.
        [Fact]
        public void StickersArePlacedMovedSavedAndReadBack()
        {
            Player player = ChooseNewPlayer();
            player.progress.ChangeCoinCount(50);
            StickerBookModule book = OpenStickerBook();
            // A new player's book has one page, and the new-page button starts out not
            // interactable.
            Assert.Single(player.progress.GetSetting<StickerBook>(ProgressID.stickerBook).pages);
            Assert.False(book.newPageButton.interactable);

            book.ToggleShop();
            Assert.True(book.stickerShop.IsOpen);
            ShopSticker(book, 3).GetComponent<Button>().Press();
            Assert.False(book.stickerShop.IsOpen);
            // Sticker 3 costs 20 here: 50 coins go down to 30.
            Assert.Equal(30, player.progress.CoinCount);
            StickerObject pending = book.stickerShop.stickerbuyPanel.GetComponentInChildren<StickerObject>();
            Assert.True(pending.IsPending);
            Assert.Equal(new[] { 3 }, player.progress.GetSetting<StickerBook>(ProgressID.stickerBook).PendingStickers);
            // Buying blocks input for a while, so the test waits before pressing the pending
            // sticker.
            Assert.True(RunUntil(() => book.AllowInputs, 300));

            // Pressing the pending sticker moves it into the page container, and it is no longer
            // pending.
            pending.GetComponent<Button>().Press();
            Assert.False(pending.IsPending);
            Assert.Same(book.stickerObjectContainer, pending.transform.parent);
            // The sticker is left to settle before its screen point is taken as the drag start.
            PlayerLoop.RunSeconds(0.6f);
            Vector2 screen = Camera.main.WorldToScreenPoint(pending.transform.position);
            Drag(pending, screen, screen + new Vector2(100f, 50f));
            Vector3 moved = pending.transform.localPosition;
            Assert.NotEqual(Vector3.zero, moved);
            Drag(pending, screen + new Vector2(100f, 50f), screen + new Vector2(100f, 50000f)); // off the page: back within it
            PlayerLoop.RunSeconds(0.2f);
            Vector3 dropped = pending.transform.localPosition;
            Assert.Equal(moved.x, dropped.x, 3);
            // Only y is clamped: the sticker stops with its top at the container's top edge, e.g.
            // a 100-high sticker at 300 - 50 = 250.
            Assert.Equal(300f - ((RectTransform)pending.transform).rect.height / 2, dropped.y, 3);
            // Exiting the module saves the book, so the read-back below sees the placed sticker
            // and an empty pending list.
            Assert.True(book.ExitModule());
            PlayerLoop.Run(2);

            StickerBook saved = CardShelf.ReadBack(player).progress.GetSetting<StickerBook>(ProgressID.stickerBook);
            ProtoStickerBook.ProtoSticker placed = saved.pages[0].stickers.Single();
            Assert.Equal(3, placed.stickerID);
            Assert.Empty(saved.PendingStickers);
            book = OpenStickerBook();
            StickerObject shown = book.stickerObjectContainer.GetComponentsInChildren<StickerObject>().Single();
            Assert.Equal(3, shown.StickerID);
            // The exact local position after reopening shows that the clamped place was saved as
            // it was shown.
            Assert.Equal(dropped, shown.transform.localPosition);
        }

        // The sticker shop sells a sticker for its price in coins and greys out those the player can't afford; a sticker
        // dearer than the player's coins is refused: no coins are taken and nothing comes to the book.
        [Fact]
        public void StickerShopSellsForCoinsAndRefusesTooDearStickers()
        {
            Player player = ChooseNewPlayer();
            // With 25 coins, sticker 4 is too dear and sticker 1 is affordable.
            player.progress.ChangeCoinCount(25);
            StickerBookModule book = OpenStickerBook();
            book.ToggleShop();
            StickerObject star = ShopSticker(book, 4), cat = ShopSticker(book, 1);
            Assert.True(star.TooExpensive);
            Assert.False(cat.TooExpensive);
            Assert.Equal(ShopCard.PRICETAG_EXPENSIVE_COLOR, star.priceTag.GetComponent<Image>().color);

            // A refused purchase keeps the coins and the shop open, and adds nothing to the
            // pending list.
            star.GetComponent<Button>().Press();
            Assert.Equal(25, player.progress.CoinCount);
            Assert.True(book.stickerShop.IsOpen);
            Assert.Empty(player.progress.GetSetting<StickerBook>(ProgressID.stickerBook).PendingStickers);

            cat.GetComponent<Button>().Press();
            // Sticker 1 costs 10: 25 coins go down to 15.
            Assert.Equal(15, player.progress.CoinCount);
            Assert.Equal(new[] { 1 }, player.progress.GetSetting<StickerBook>(ProgressID.stickerBook).PendingStickers);
            Assert.True(RunUntil(() => book.AllowInputs, 300));
            book.ToggleShop();
            Assert.True(star.TooExpensive);
            // Sticker 3 costs 20, as the first test shows, so at 15 coins it is now greyed as
            // well.
            Assert.True(ShopSticker(book, 3).TooExpensive);
        }
    }
}
