using System.Linq;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.SceneObjects;

namespace QuateVia.Tests
{
    public class UIHelperTests : GameRun
    {
        // A double-click button tells of two clicks within its click time, not of two slow ones; a long-press button tells
        // of a press held 1.5 seconds (and turns its button off), not of a shorter one or one that leaves the button.
        [Fact]
        public void DoubleClickAndLongPressButtonsTellOfTheirGesture()
        {
            int doubleClicks = 0, longPresses = 0;
            ButtonDoubleClick doubleClick = SceneObject<ButtonDoubleClick>("DoubleClickButton", b =>
            {
                b.gameObject.AddComponent<Image>();
                b.doubleClickEvent = new ButtonDoubleClick.DoubleClickEvent();
                b.doubleClickEvent.AddListener(() => doubleClicks++);
            });
            SimulatedInput.ClickUI(doubleClick.gameObject);
            PlayerLoop.RunSeconds(0.6f);
            SimulatedInput.ClickUI(doubleClick.gameObject);
            Assert.Equal(0, doubleClicks);
            PlayerLoop.RunSeconds(0.3f);
            SimulatedInput.ClickUI(doubleClick.gameObject);
            Assert.Equal(1, doubleClicks);

            ButtonLongPress longPress = SceneObject<ButtonLongPress>("DeleteButton", b =>
            {
                b.gameObject.AddComponent<Image>();
                b.gameObject.AddComponent<Button>();
                b.longPressEvent = new ButtonLongPress.LongPressEvent();
                b.longPressEvent.AddListener(() => longPresses++);
            });
            var pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(longPress.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            PlayerLoop.RunSeconds(1f);
            ExecuteEvents.Execute(longPress.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(longPress.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            PlayerLoop.RunSeconds(1f);
            ExecuteEvents.Execute(longPress.gameObject, pointer, ExecuteEvents.pointerExitHandler);
            PlayerLoop.RunSeconds(1f);
            Assert.Equal(0, longPresses);
            ExecuteEvents.Execute(longPress.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            PlayerLoop.RunSeconds(1.6f);
            Assert.Equal(1, longPresses);
            Assert.False(longPress.GetComponent<Button>().interactable);
        }

        // DPI scaling, both modes: a button is kept between the game's least button size and 2.2 cm, and within 15 % of
        // the screen height, by its scale; a panel with a layout element is kept between its least and most size through
        // the layout. Both follow a change of the screen's density.
        [Fact]
        public void DpiScalingKeepsButtonsAtAFingersSize()
        {
            float dpi = Screen.dpi;
            try
            {
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                canvas.AddComponent<GraphoResolution>();
                ButtonDPIScaler button = SceneObject<ButtonDPIScaler>("Button", b => ((RectTransform)b.transform).sizeDelta = new Vector2(40f, 20f), canvas.transform);
                ComponentDPIScaler panel = SceneObject<ComponentDPIScaler>("CardPanel", p =>
                {
                    LayoutElement layout = p.gameObject.AddComponent<LayoutElement>();
                    layout.preferredWidth = 400f;
                    layout.preferredHeight = 100f;
                    p.constraintDirection = ComponentDPIScaler.ConstraintDirection.Height;
                    p.constrainWithScale = false;
                }, canvas.transform);
                PlayerLoop.Run(2);
                float cm = 2.54f / Screen.dpi;
                Assert.Equal(GameSettings.minButtonSizeCM, 20f * button.transform.localScale.y * cm, 2);
                Assert.Equal(2.2f, panel.GetComponent<LayoutElement>().preferredHeight * cm, 2);
                Assert.Equal(4f * panel.GetComponent<LayoutElement>().preferredHeight, panel.GetComponent<LayoutElement>().preferredWidth, 2);

                Screen.dpi = 400f;
                PlayerLoop.Run(2);
                Assert.Equal(0.15f * Screen.height, 20f * button.transform.localScale.y, 1); // a finger's size would be too much of the screen
                Assert.Equal(panel.minSizeCM, panel.GetComponent<LayoutElement>().preferredHeight * 2.54f / 400f, 2);
            }
            finally
            {
                Screen.dpi = dpi;
            }
        }

        static SpriteRenderer Sprite(string name)
        {
            SpriteRenderer renderer = new GameObject(name).AddComponent<SpriteRenderer>();
            renderer.sprite = UnityEngine.Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f);
            return renderer;
        }

        // Relative layout: a panel scaled to half of the camera's view and placed at its upper right corner, and a badge
        // a fifth of the panel's height placed at the panel's lower left corner; a new screen shape lays them out again.
        [Fact]
        public void RelativeLayoutFollowsTheViewAndEachOther()
        {
            Camera camera = MainCamera();
            camera.orthographicSize = 5f;
            SpriteRenderer panel = Sprite("Panel"), badge = Sprite("Badge");
            panel.gameObject.AddComponent<RelativeScaler>().Size = new Vector2(0.5f, 0.5f);
            RelativePositioner corner = panel.gameObject.AddComponent<RelativePositioner>();
            corner.Position = corner.Pivot = Vector2.one;
            RelativeScaler badgeSize = badge.gameObject.AddComponent<RelativeScaler>();
            badgeSize.RelativeTo = panel.transform;
            badgeSize.Size = new Vector2(0.2f, 0.2f);
            badgeSize.Aspect = RelativeScaler.AspectScaling.FROM_VERTICAL;
            RelativePositioner badgePlace = badge.gameObject.AddComponent<RelativePositioner>();
            badgePlace.RelativeTo = panel.transform;
            badgePlace.Position = badgePlace.Pivot = Vector2.zero;
            PlayerLoop.Run(2);

            float halfWidth = camera.aspect * 5f;
            Assert.Equal(new Vector3(halfWidth, 5f, 0f), panel.bounds.max);
            Assert.Equal(halfWidth, panel.bounds.size.x, 3);
            Assert.Equal(1f, badge.bounds.size.y, 3);
            Assert.Equal(1f, badge.bounds.size.x, 3);
            Assert.Equal((Vector2)panel.bounds.min, (Vector2)badge.bounds.min);

            Screen.SetResolution(1024, 768, false);
            try
            {
                PlayerLoop.Run(2);
                Assert.Equal(camera.aspect * 5f, panel.bounds.max.x, 3);
                Assert.Equal(camera.aspect * 5f, panel.bounds.size.x, 3);
                Assert.Equal((Vector2)panel.bounds.min, (Vector2)badge.bounds.min);
            }
            finally
            {
                Screen.SetResolution(1280, 720, false);
            }

            // Placed relative to another object later, the badge follows that object when it moves
            SpriteRenderer card = Sprite("Card");
            badgePlace.RelativeTo = card.transform;
            PlayerLoop.Run(2);
            card.transform.position = new Vector3(-2f, -1f, 0f);
            PlayerLoop.Run(2);
            Assert.Equal((Vector2)card.bounds.min, (Vector2)badge.bounds.min);
        }

        // Screen and UI fades: the screen fade goes from its colour to the other in its time and then turns itself off; a
        // UI element fades its alpha after its delay and then tells it is done.
        [Fact]
        public void ScreenAndUIFadesRunTheirTime()
        {
            ScreenFade.StartAlphaFade(Color.black, Color.clear, 1f);
            ScreenFade fade = Game.PersistentObject.GetComponent<ScreenFade>();
            PlayerLoop.RunSeconds(0.5f);
            Assert.Equal(0.5f, ((Color)Serialized(fade, "currentColor")).a, 1);
            Assert.True(fade.enabled);
            PlayerLoop.RunSeconds(0.6f);
            Assert.False(fade.enabled);
            Assert.Equal(Color.clear, (Color)Serialized(fade, "currentColor"));

            RectTransform bubble = SceneObject<RectTransform>("Bubble");
            bool faded = false;
            QuateVia.ingame.spellOrde.UITweenExtensions.UIFade(bubble, 1f, 0f, 1f, 0.5f, () => faded = true);
            CanvasGroup group = bubble.GetComponent<CanvasGroup>();
            Assert.Equal(0f, group.alpha);
            PlayerLoop.RunSeconds(1f);
            Assert.Equal(0.5f, group.alpha, 1);
            Assert.False(faded);
            PlayerLoop.RunSeconds(0.6f);
            Assert.Equal(1f, group.alpha);
            Assert.True(faded);
        }

        // The login form's device name field is filled with this device's name unless a name is typed, and shown only
        // when the game asks for device names.
        [Fact]
        public void LoginFormOffersTheDeviceName()
        {
            bool showDeviceName = GameSettings.showDeviceNameInLogin;
            try
            {
                InputField typed = SceneObject<InputField>("TypedName", i => i.text = "Luokan kone");
                foreach (bool shown in new[] { false, true })
                {
                    GameSettings.showDeviceNameInLogin = shown;
                    DeviceName field = SceneObject<DeviceName>("DeviceNameGroup", d => d.nameInput = SceneObject<InputField>("DeviceName", null, d.transform));
                    Assert.Equal(SystemInfo.deviceName, field.nameInput.text);
                    Assert.Equal(shown, field.gameObject.activeSelf);
                }
                SceneObject<DeviceName>("TypedGroup", d => d.nameInput = typed);
                Assert.Equal("Luokan kone", typed.text);
            }
            finally
            {
                GameSettings.showDeviceNameInLogin = showDeviceName;
            }
        }
    }
}
