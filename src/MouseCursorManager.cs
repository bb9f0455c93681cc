/*
 * Applies a hand cursor texture chosen through the static cursorType. Init loads the four textures
 * from Resources and adds an instance of this component to the persistent object. LateUpdate then
 * compares the requested type with the one last applied and calls Cursor.SetCursor only when they
 * differ, so a new cursorType takes effect at the end of the frame in which it is set.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class MouseCursorManager : MonoBehaviour {
      public enum CursorType { NONE, DEFAULT, HIGHLIGHT, DEFAULT_CLICK, HIGHLIGHT_CLICK }

      // Static states.

      static Texture2D defaultCursor = null;
      static Texture2D highlightCursor;
      static Texture2D defaultClickCursor;
      static Texture2D highlightClickCursor;

      static CursorType currentCursor;

      public static CursorType cursorType { get; set; }

      public static void Init()
      {
            // Setting the applied type to NONE and the requested type to DEFAULT makes the first
            // LateUpdate see a difference and install the default cursor.
            currentCursor = CursorType.NONE;

            defaultCursor = Resources.Load<Texture2D>("cursors/cursor_hand");
            highlightCursor = Resources.Load<Texture2D>("cursors/cursor_hand_lit");
            defaultClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click");
            highlightClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click_lit");

            cursorType = CursorType.DEFAULT;

            QuateVia.Game.PersistentObject.AddComponent<MouseCursorManager>();
      }

      void LateUpdate()
      {
            if (currentCursor == cursorType) return;

            currentCursor = cursorType;

            switch (currentCursor) {
                  // To make the cursor invisible in unity, set it to null.
                  case CursorType.NONE: Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto); break;
                  // Every texture uses the same hotspot, 9 pixels from the left and 1 from the
                  // top. DEFAULT, and any value without its own case, falls to the default branch.
                  case CursorType.HIGHLIGHT: Cursor.SetCursor(highlightCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto); break;
                  case CursorType.DEFAULT_CLICK: Cursor.SetCursor(defaultClickCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto); break;
                  case CursorType.HIGHLIGHT_CLICK: Cursor.SetCursor(highlightClickCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto); break;
                  default: Cursor.SetCursor(defaultCursor, new Vector2(9.0f, 1.0f), CursorMode.Auto); break;
            }
      }
}
