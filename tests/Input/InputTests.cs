/*
 * Drives mouse and keyboard through simulated input and a player loop stepped frame by frame,
 * checking what the game's listeners, keyboard reader, cursor manager and progress dialogs see.
 * SceneWithItem resets the loop and builds a main camera with a one-unit clickable item at the
 * screen's centre. Each test runs a frame before simulating input and checks results only after
 * the frames that carry the input have run. Static switches such as GInput.inputEnabled are set
 * back before a test ends.
 */
using System.Collections.Generic;
using System.Reflection;
using QuateVia.game;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class InputTests
    {
        // A scene with the main camera and a clickable one-unit item at its centre.
        static GameObject SceneWithItem()
        {
            // Resets the player loop before the scene is built, so each test starts from its own
            // frame state.
            PlayerLoop.Reset();
            SceneObjects.MainCamera();
            GameObject item = new GameObject("Item");
            item.AddComponent<BoxCollider2D>();
            return item;
        }

        /// <summary>
        /// Half of a 1280 × 720 screen, the point where the item sits under the main camera.
        /// </summary>
        static readonly Vector2 Centre = new Vector2(640f, 360f);

        [Fact]
        public void ClickReachesItsListenerOnceAndNotOutsideTheItem()
        {
            GameObject item = SceneWithItem();
            int clicks = 0;
            item.AddEventListener<MouseClickedEvent>(e => clicks++);
            // A frame with no input runs first, so the click lands in a later frame.
            PlayerLoop.RunFrame();

            SimulatedInput.ClickMouse(Centre);
            // Three frames let the press and release of the click pass before counting.
            PlayerLoop.Run(3);
            Assert.Equal(1, clicks);

            // 100 px right of the centre misses the one-unit item, and the later click on the
            // unclickable item must not count either, so the total stays 1.
            SimulatedInput.ClickMouse(Centre + new Vector2(100f, 0f));
            PlayerLoop.Run(3);
            item.SetClickable(false);
            SimulatedInput.ClickMouse(Centre);
            PlayerLoop.Run(3);
            Assert.Equal(1, clicks);
        }

        // Moves of 100 px and then 10 px over two frames of 1/60 s: 110 px in 2/60 s (EventDispatcher.GetAverageDragSpeed).
        [Fact]
        public void DragReportsItsAverageSpeed()
        {
            GameObject item = SceneWithItem();
            var speeds = new List<float>();
            int started = 0, clicks = 0;
            item.AddEventListener<MouseDragStartedEvent>(e => started++);
            item.AddEventListener<MouseDragEndedEvent>(e => speeds.Add(e.dragSpeed.x));
            item.AddEventListener<MouseClickedEvent>(e => clicks++);
            PlayerLoop.RunFrame();

            SimulatedInput.MousePosition = Centre;
            SimulatedInput.PressMouse();
            PlayerLoop.RunFrame();
            SimulatedInput.MousePosition = Centre + new Vector2(100f, 0f);
            PlayerLoop.RunFrame();
            SimulatedInput.MousePosition = Centre + new Vector2(110f, 0f);
            PlayerLoop.RunFrame();
            SimulatedInput.ReleaseMouse();
            PlayerLoop.RunFrame();

            Assert.Equal(1, started);
            // A press that turns into a drag does not also count as a click.
            Assert.Equal(0, clicks);
            Assert.Single(speeds);
            // 110 px over 2/60 s is 110 × 30 = 3300 px/s, checked within 1.
            Assert.Equal(3300f, speeds[0], 1f);
        }

        // The game reads the keyboard once a frame (Game.Update); GInput shuts all input off.
        [Fact]
        public void GameAdvancesTheKeyboardReaderThroughGInput()
        {
            using (var run = new GameRun())
            {
                KeyboardReader keyboard = KeyboardReader.Instance;
                // Flushes and drains the last typed keys so nothing from earlier frames is
                // counted.
                keyboard.Flush();
                keyboard.GetLastKeys();
                SimulatedInput.TapKey(KeyCode.Alpha3);
                SimulatedInput.TypeText("3");
                PlayerLoop.RunFrame();
                // The number key reads as pressed in the frame of the tap only; WasKeyDown and the
                // typed characters still report it a frame later.
                Assert.True(keyboard.IsNumberKeyPressed(3));
                PlayerLoop.RunFrame();
                Assert.False(keyboard.IsNumberKeyPressed(3));
                Assert.True(keyboard.WasKeyDown(KeyCode.Alpha3));
                Assert.Equal(new[] { '3' }, keyboard.GetLastKeys());

                // Posts a key directly to the reader, not through simulated input; it is seen
                // after the next frame.
                keyboard.PostKeyPress(KeyCode.Return);
                PlayerLoop.RunFrame();
                Assert.True(keyboard.KeyPressed(KeyCode.Return));

                // Input stays off for the whole frame that carries the tap, then is turned back on
                // before the assert, since the flag is static and shared by later tests.
                GInput.inputEnabled = false;
                SimulatedInput.TapKey(KeyCode.Space);
                PlayerLoop.RunFrame();
                GInput.inputEnabled = true;
                Assert.False(keyboard.IsKeyDown(KeyCode.Space));
            }
        }

        // Game starts the cursor (MouseCursorManager.Init), which sets the cursor chosen for the frame.
        [Fact]
        public void CursorFollowsTheChosenCursorType()
        {
            using (var run = new GameRun())
            {
                Assert.NotNull(run.game.GetComponent<MouseCursorManager>());
                // Reads through reflection the texture last set on Cursor, which is kept in a
                // non-public static field.
                FieldInfo cursor = typeof(Cursor).GetField("s_Texture", BindingFlags.Static | BindingFlags.NonPublic);
                PlayerLoop.RunFrame();
                Assert.Equal("cursor_hand", ((Texture2D)cursor.GetValue(null)).name);
                // The cursor type is static, and the next frame applies it.
                MouseCursorManager.cursorType = MouseCursorManager.CursorType.HIGHLIGHT_CLICK;
                PlayerLoop.RunFrame();
                Assert.Equal("cursor_hand_click_lit", ((Texture2D)cursor.GetValue(null)).name);
            }
        }
    
        // The progress dialog shows named bars while a bar is left: a hidden bar goes at the next frame, ESC cancels them all.
        // The menus' own progress dialog (MenuManager) is a menu that its cancel button closes.
        [Fact]
        public void ProgressDialogShowsItsBarsUntilHiddenOrCanceled()
        {
            PlayerLoop.Reset();
            int canceled = 0;
            GUIHandler.ShowProgressDialog(new ProgressParams("upload", 1, 4, true, "Lähetetään"));
            // Two named bars; only the second has a cancel listener, so the cancel count below
            // comes from it alone.
            GUIHandler.ShowProgressDialog(new ProgressParams("download", 0, 2, false, null) { cancelListener = (sender, args) => canceled++ });
            PlayerLoop.RunFrame();
            Assert.True(GUIHandler.IsEnabled);
            // The dialog has no icon texture: its window still gets a size
            Assert.True(GameObject.Find("ProgressDialog").GetComponent<ProgressDialog>().windowRect.height > 0);
            // Hiding one bar leaves the dialog on while the other bar remains.
            GUIHandler.ShowProgressDialog(new ProgressParams("upload", 4, 4, true, null) { hide = true });
            PlayerLoop.RunFrame();
            Assert.True(GUIHandler.IsEnabled);

            // ESC cancels the remaining bar, calling its listener once, and the dialog is off
            // within two frames.
            SimulatedInput.TapKey(KeyCode.Escape);
            PlayerLoop.Run(2);
            Assert.Equal(1, canceled);
            Assert.False(GUIHandler.IsEnabled);
            // Hiding a bar that was already canceled leaves the dialog off.
            GUIHandler.ShowProgressDialog(new ProgressParams("download", 0, 2, false, null) { hide = true });
            PlayerLoop.RunFrame();
            Assert.False(GUIHandler.IsEnabled);

            MenuManager.Instance.ShowProgressDialog("Tallennetaan", true, cancelable: true);
            Assert.True(MenuManager.Instance.InMenus());
            // The menu closes at once on the click, with no frame run in between.
            SimulatedInput.ClickUI(GameObject.Find("Cancel Button"));
            Assert.False(MenuManager.Instance.InMenus());
        }
}
}
