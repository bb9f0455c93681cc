/*
 * Exercises UI parts of the game screens by building their objects by hand and advancing the
 * engine's PlayerLoop, with no scene or prefab loaded. The parts covered are camera backgrounds,
 * canvas placement with modal closing, an inventory cell with its tooltip, and a row of item
 * statistics. Fields that a scene would serialize are filled through Set or public fields, and a
 * frame is run before the checks that depend on the components having started.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.avatar.items;
using QuateVia.ingame;
using QuateVia.Protobuf.Logging;
using QuateVia.statistics;
using QuateVia.ui;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    public class ScreenPartsTests
    {
        // A [SerializeField] that the scene or prefab sets.
        static void Set(object target, string field, object value)
        {
            // NonPublic | Instance finds private or protected fields of the runtime type, but not
            // a private field declared on a base class. A misspelt name makes GetField return
            // null, so SetValue throws a NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        // A module's background is a colour ("RGB:r,g,b", grey when it can't be read) or a sprite of the Resources.
        [Fact]
        public void ModuleBackgroundIsAColourOrASprite()
        {
            PlayerLoop.Reset();
            Camera camera = MainCamera();
            // Each channel is a 0–255 byte, so 255, 0, 51 become 1, 0 and 0.2 (51 / 255).
            BackgroundSelector.SelectBackground("RGB:255,0,51");
            Assert.Equal(new Color(1f, 0f, 0.2f), camera.backgroundColor);

            // A value without the RGB prefix is read as a Resources path. The sprite is expected
            // on the SpriteRenderer of the object tagged TAG_BACKGROUNDIMAGE, which also carries a
            // ModuleBackground.
            BackgroundSelector.SelectBackground("Backgrounds/Hills");
            GameObject background = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
            SpriteRenderer image = background.GetComponent<SpriteRenderer>();
            Assert.EndsWith("Hills", image.sprite.name);
            Assert.NotNull(background.GetComponent<ModuleBackground>());

            // A green channel that isn't a number and a missing blue channel fall back to grey and
            // hide the earlier picture.
            BackgroundSelector.SelectBackground("RGB:12,x");
            Assert.Equal(Color.gray, camera.backgroundColor);
            Assert.False(image.enabled);
            // GenerateBackground is expected to re-enable the same tagged object and pick one of
            // five sprites. Only the part after the last '/' is compared, so a path prefix in the
            // sprite name doesn't matter.
            BackgroundSelector.GenerateBackground();
            Assert.True(image.enabled);
            Assert.Same(background, GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE"));
            Assert.Contains(image.sprite.name.Split('/').Last(), new[] { "Field", "HauntedHouse", "Hills", "Island", "Nature" });
        }

        // UI objects move to their canvas of the scene's uGUI holder; a modal one blocks the others and, when set so, closes
        // at a click outside it. Without a holder an object gets a canvas of its own, whose scaler tells its listeners of
        // screen size changes.
        [Fact]
        public void CanvasSwitcherPlacesObjectsAndClosesModalsOnAnOutsideClick()
        {
            using (var run = new GameRun())
            {
                // The holder gets the three named canvases that the switchers choose among.
                GameObject holder = new GameObject("uGUI Holder", typeof(RectTransform));
                foreach (string canvas in new[] { "Canvas", "OverlayCanvas", "ModalCanvas" })
                    Add<Canvas>(holder, canvas);
                CanvasSwitcher panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<CanvasSwitcher>();
                int moved = 0;
                // One move, onto OverlayCanvas, is expected from the first frame.
                panel.CanvasChangedListeners += () => moved++;
                CanvasSwitcher dialog = new GameObject("Dialog", typeof(RectTransform)).AddComponent<CanvasSwitcher>();
                // makeModal sends the dialog to ModalCanvas and makes it the current modal object,
                // and deactivateWhenClickedOutside lets a click outside it close it.
                dialog.makeModal = true;
                dialog.deactivateWhenClickedOutside = true;
                PlayerLoop.RunFrame();

                Assert.Equal("OverlayCanvas", panel.transform.parent.name);
                Assert.Equal(1, moved);
                Assert.Equal("ModalCanvas", dialog.transform.parent.name);
                Assert.Same(dialog.gameObject, GUIHandler.CurrentModalObject);
                // ClickUI returns false because the modal dialog blocks the panel. The
                // ModalBlocker under the modal canvas takes the outside click instead, which
                // deactivates the dialog and clears the current modal object.
                Assert.False(SimulatedInput.ClickUI(panel.gameObject));
                Assert.True(SimulatedInput.ClickUI(dialog.transform.parent.Find("ModalBlocker").gameObject));
                Assert.False(dialog.gameObject.activeSelf);
                Assert.Null(GUIHandler.CurrentModalObject);

                // Object.Destroy takes effect at the end of the frame, so a frame runs before the
                // loose switcher is made and can no longer find the holder.
                Object.Destroy(holder);
                PlayerLoop.RunFrame();
                CanvasSwitcher loose = new GameObject("Loose", typeof(RectTransform)).AddComponent<CanvasSwitcher>();
                PlayerLoop.RunFrame();
                GraphoResolution scaler = loose.transform.parent.GetComponent<GraphoResolution>();
                var sizes = new List<Vector2>();
                scaler.AddCanvasScaleListerer((canvas, scale, size, dpi) => sizes.Add(size));
                // Expected entries are 1280 x 720, the size before the change, then 1024 x 768
                // after the frame. The reset to 1280 x 720 comes after the last frame, so it adds
                // no entry and only restores the screen.
                Screen.SetResolution(1024, 768, false);
                PlayerLoop.RunFrame();
                Screen.SetResolution(1280, 720, false);
                Assert.Equal(new[] { new Vector2(1280, 720), new Vector2(1024, 768) }, sizes);
            }
        }

        // An inventory cell shows its card, count, equipped state and colour tag, and its tooltip while pointed at; the
        // tooltip stays within the rendering camera's view.
        [Fact]
        public void InventoryCellShowsItsCardAndTooltip()
        {
            PlayerLoop.Reset();
            Camera camera = MainCamera();
            Card card = new GameObject("Hat").AddComponent<Card>();
            card.gameObject.AddComponent<WearableItemCard>();
            card.title = card.description = "level_passed";
            card.picture = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

            GameObject cell = new GameObject("Cell", typeof(RectTransform));
            // The cell stays inactive while its fields are wired and is activated at the end, so
            // it never runs with some fields still empty.
            cell.SetActive(false);
            InventoryItem item = cell.AddComponent<InventoryItem>();
            item.equippedColor = Color.green;
            GameObject count = Child(cell, "Count");
            Set(item, "cardCountObj", count);
            Set(item, "cardCountText", Add<TextMeshProUGUI>(count, "Text"));
            Set(item, "cardEquippedObj", Child(cell, "Equipped"));
            Set(item, "cardPicture", Add<Image>(cell, "Picture"));
            Set(item, "colorableTag", Add<Image>(cell, "ColorTag"));
            Set(item, "cardBackground", cell.AddComponent<Image>());
            ((RectTransform)cell.transform).sizeDelta = new Vector2(1f, 1f);
            // With orthographic size 5 on 1280 x 720 the view spans about ±8.89 by ±5 units. A 1 x
            // 1 cell at (-8.5, 4.5) therefore sits in the top-left corner, where a 3 x 2 tooltip
            // beside it would spill out unless moved in.
            cell.transform.position = new Vector3(-8.5f, 4.5f, 0f);
            cell.SetActive(true);

            GameObject tooltipObject = new GameObject("Tooltip", typeof(RectTransform), typeof(CanvasGroup));
            TooltipPanel tooltip = tooltipObject.AddComponent<TooltipPanel>();
            tooltip.title = Add<TextMeshProUGUI>(tooltipObject, "Title");
            tooltip.description = Add<TextMeshProUGUI>(tooltipObject, "Description");
            tooltip.picture = Add<Image>(tooltipObject, "Picture");
            tooltip.renderingCamera = camera;
            ((RectTransform)tooltipObject.transform).sizeDelta = new Vector2(3f, 2f);
            tooltipObject.SetActive(false);
            PlayerLoop.RunFrame();

            // InitItem puts the card picture on the Picture image and leaves the count hidden. A
            // CardCount of 3 shows "3", and CardEquipped paints the background with equippedColor.
            item.InitItem(card, tooltip);
            Assert.Same(card.picture, item.GetComponentsInChildren<Image>().Single(i => i.name == "Picture").sprite);
            Assert.False(count.activeSelf);
            item.CardCount = 3;
            item.CardEquipped = true;
            item.Colorable = true;
            Assert.Equal("3", count.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.True(count.activeSelf);
            Assert.Equal(Color.green, cell.GetComponent<Image>().color);

            // The pointer handlers are called with null event data.
            item.OnPointerEnter(null);
            Assert.True(tooltipObject.activeSelf);
            Assert.Equal(card.TranslatedTitle, tooltip.title.text);
            var corners = new Vector3[4];
            ((RectTransform)tooltipObject.transform).GetWorldCorners(corners);
            // Half extents are 5 and aspect × 5 (about 8.89). The bottom-left x and the top-right
            // y must lie inside the view, with 0.01 allowed for rounding at the edge.
            float halfHeight = camera.orthographicSize, halfWidth = camera.aspect * halfHeight;
            Assert.InRange(corners[0].x, -halfWidth - 0.01f, halfWidth);
            Assert.InRange(corners[2].y, -halfHeight, halfHeight + 0.01f);
            item.OnPointerExit(null);
            Assert.False(tooltipObject.activeSelf);
        }

        // A row of the item statistics: a coloured block per trial, the share right, the times shown and the background by
        // the gradient; pressing a block shows that trial in the tooltip.
        [Fact]
        public void ItemStatisticsRowShowsTheTrialsOfAnItem()
        {
            PlayerLoop.Reset();
            GameObject rowObject = new GameObject("Row", typeof(RectTransform));
            ItemStats row = rowObject.AddComponent<ItemStats>();
            row.graph = (RectTransform)Child(rowObject, "Graph").transform;
            GameObject nameBackground = Child(rowObject, "Name");
            nameBackground.AddComponent<Image>();
            row.itemNameObj = Add<TextMeshProUGUI>(nameBackground, "Text");
            row.timesShownObj = Add<TextMeshProUGUI>(rowObject, "TimesShown");
            row.correctPercentageObj = Add<TextMeshProUGUI>(rowObject, "Percentage");
            GameObject tooltipObject = new GameObject("Tooltip", typeof(RectTransform));
            ItemStatsTooltip tooltip = tooltipObject.AddComponent<ItemStatsTooltip>();
            tooltip.targetItem = Add<TextMeshProUGUI>(tooltipObject, "Target");
            tooltip.wrongAnswer = Add<TextMeshProUGUI>(tooltipObject, "Wrong");
            tooltip.tryNum = Add<TextMeshProUGUI>(tooltipObject, "Try");
            tooltip.selectionPointer = Add<Image>(tooltipObject, "Pointer");
            tooltipObject.SetActive(false);
            Gradient gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 1f) } };

            var trials = new List<ProtoMiniLogTrial>
            {
                new ProtoMiniLogTrial { target = "a", answer = "a", answerWasCorrect = true },
                new ProtoMiniLogTrial { target = "a", answer = "o" },
                new ProtoMiniLogTrial { target = "a", answer = "a", answerWasCorrect = true },
                new ProtoMiniLogTrial { target = "a", answer = "a", answerWasCorrect = true }
            };
            // Three of four trials are correct, giving "75%", "x4", blocks in trial order and the
            // name colour gradient.Evaluate(0.75).
            row.SetItem(null, "a", trials, tooltip, gradient);
            Image[] blocks = row.graph.GetComponentsInChildren<Image>();
            Assert.Equal(new[] { row.correctTrialColor, row.wrongTrialColor, row.correctTrialColor, row.correctTrialColor }, blocks.Select(b => b.color));
            Assert.Equal(new[] { "a", "75%", "x4" }, new[] { row.itemNameObj.text, row.correctPercentageObj.text, row.timesShownObj.text });
            Assert.Equal(gradient.Evaluate(0.75f), nameBackground.GetComponent<Image>().color);

            // Block 1 is the wrong trial. Trials are numbered from one, so the tooltip reads T2, a
            // and o, and it shows only while the pointer is down.
            blocks[1].GetComponent<ItemTrialTooltip>().OnPointerDown(null);
            Assert.True(tooltipObject.activeSelf);
            Assert.Equal(new[] { "T2", "a", "o" }, new[] { tooltip.tryNum.text, tooltip.targetItem.text, tooltip.wrongAnswer.text });
            blocks[1].GetComponent<ItemTrialTooltip>().OnPointerUp(null);
            Assert.False(tooltipObject.activeSelf);

            // One trial leaves a single block and 100%. GetComponentsInChildren skips inactive
            // children by default, so only active blocks are counted.
            row.SetItem(null, "a", trials.Take(1).ToList(), tooltip, gradient);
            Assert.Equal(1, row.graph.GetComponentsInChildren<Image>().Length);
            Assert.Equal("100%", row.correctPercentageObj.text);
        }
    }
}
