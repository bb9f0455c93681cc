// The stand-in's own input simulation: what a player would press, type, point at and touch, applied from the next frame on.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class SimulatedInput
    {
        static void At(int framesFromNext, System.Action apply) => Input.s_Pending.Add((framesFromNext, apply));

        // The key goes down at the next frame (GetKeyDown that frame) and stays held until ReleaseKey.
        public static void PressKey(KeyCode key) => At(0, () => Input.Press(key));
        // The key comes up at the next frame (GetKeyUp that frame).
        public static void ReleaseKey(KeyCode key) => At(0, () => Input.Release(key));
        // Down at the next frame, up at the frame after.
        public static void TapKey(KeyCode key) { At(0, () => Input.Press(key)); At(1, () => Input.Release(key)); }

        // Input.inputString for the next frame.
        public static void TypeText(string text) => At(0, () => Input.s_NextString = text ?? "");

        // Moves the mouse (screen pixels, origin bottom-left); takes effect at once.
        public static Vector3 MousePosition
        {
            get => Input.s_MousePosition;
            set { Input.s_MouseDelta += value - Input.s_MousePosition; Input.s_MousePosition = value; }
        }

        public static void PressMouse(int button = 0) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouse(int button = 0) => ReleaseKey(KeyCode.Mouse0 + button);
        // Moves the mouse to the position and clicks: button down at the next frame, up at the frame after.
        public static void ClickMouse(Vector2 position, int button = 0) { MousePosition = position; TapKey(KeyCode.Mouse0 + button); }

        // Scroll wheel movement for the next frame.
        public static void Scroll(Vector2 delta) => At(0, () => Input.s_NextScroll = delta);

        // Overrides an axis (e.g. "Horizontal") until ClearAxis.
        public static void SetAxis(string axis, float value) => Input.s_Axes[axis] = value;
        public static void ClearAxis(string axis) => Input.s_Axes.Remove(axis);

        // Touches seen during the next frame only.
        public static void SetTouches(params Touch[] touches) => At(0, () => Input.s_NextTouches = touches ?? new Touch[0]);

        // Clicks a UI object at once, as the EventSystem would for a player's click on it: pointer down, up and click
        // go to the handlers on the object or its nearest parent that has them (no hit test, no frame needed).
        // Returns whether something took the click.
        public static bool ClickUI(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            var data = new EventSystems.PointerEventData(EventSystems.EventSystem.current) { button = EventSystems.PointerEventData.InputButton.Left, clickCount = 1, eligibleForClick = true };
            if (target.transform is RectTransform rt)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                data.position = data.pressPosition = (corners[0] + corners[2]) / 2f;
            }
            data.rawPointerPress = target;
            GameObject press = EventSystems.ExecuteEvents.ExecuteHierarchy(target, data, EventSystems.ExecuteEvents.pointerDownHandler);
            GameObject click = EventSystems.ExecuteEvents.GetEventHandler<EventSystems.IPointerClickHandler>(target);
            data.pointerPress = press ?? click;
            if (data.pointerPress != null) EventSystems.ExecuteEvents.Execute(data.pointerPress, data, EventSystems.ExecuteEvents.pointerUpHandler);
            if (click != null) EventSystems.ExecuteEvents.Execute(click, data, EventSystems.ExecuteEvents.pointerClickHandler);
            return press != null || click != null;
        }

        // Releases everything and forgets what was queued.
        public static void Clear() => Input.Reset();
    }
}
