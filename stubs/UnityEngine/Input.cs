// Stand-in for UnityEngine's (legacy) Input: keys, mouse, axes, virtual buttons and touches, fed by StandIn.SimulatedInput one frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        internal static readonly List<(int frames, Action apply)> s_Pending = new List<(int, Action)>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Touch[] s_NextTouches = new Touch[0];
        internal static string s_NextString = "";
        internal static Vector3 s_MousePosition, s_MouseDelta;
        internal static Vector2 s_NextScroll;
        static Touch[] s_Touches = new Touch[0];
        static string s_InputString = "";
        static Vector2 s_Scroll;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => s_MousePosition;
        public static Vector2 mouseScrollDelta => s_Scroll;
        public static string inputString => s_InputString;
        public static bool anyKey => s_Held.Count > 0;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static Touch GetTouch(int index) => s_Touches[index];

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        // Unity's default input manager: virtual buttons and axes mapped onto keys.
        static readonly Dictionary<string, KeyCode[]> s_Buttons = new Dictionary<string, KeyCode[]>
        {
            ["Fire1"] = new[] { KeyCode.Mouse0, KeyCode.LeftControl }, ["Fire2"] = new[] { KeyCode.Mouse1, KeyCode.LeftAlt },
            ["Fire3"] = new[] { KeyCode.Mouse2, KeyCode.LeftShift }, ["Jump"] = new[] { KeyCode.Space },
            ["Submit"] = new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space }, ["Cancel"] = new[] { KeyCode.Escape },
        };
        static KeyCode[] ButtonKeys(string name)
        {
            if (s_Buttons.TryGetValue(name, out var keys)) return keys;
            throw new ArgumentException("Input Button " + name + " is not setup.");
        }
        public static bool GetButton(string name) => ButtonKeys(name).Any(GetKey);
        public static bool GetButtonDown(string name) => ButtonKeys(name).Any(GetKeyDown);
        public static bool GetButtonUp(string name) => ButtonKeys(name).Any(GetKeyUp);

        public static float GetAxis(string name)
        {
            if (s_Axes.TryGetValue(name, out float v)) return v;
            switch (name)
            {
                // Keys give -1, 0 or 1 at once, with no smoothing. Unity's default Horizontal and
                // Vertical axes ramp toward their target over several frames and also read
                // joysticks.
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + name + " is not setup.");
            }
        }

        public static void ResetInputAxes() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); }

        static KeyCode KeyFromName(string name)
        {
            switch (name)
            {
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
                case "space": return KeyCode.Space;
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
            }
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            // Names are matched against KeyCode member names without regard to case, so "LeftAlt",
            // "mouse0" or even a plain number are accepted here. Unity rejects those names.
            // Unity's own names such as "left alt", "mouse 0" or "[1]" are not in the list above
            // and throw here.
            if (Enum.TryParse(name, true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        internal static void Press(KeyCode k) { if (s_Held.Add(k)) s_Down.Add(k); }
        internal static void Release(KeyCode k) { if (s_Held.Remove(k)) s_Up.Add(k); }

        // Applies what the host simulated for this frame.
        internal static void BeginFrame()
        {
            var due = s_Pending.Where(p => p.frames <= 0).ToList();
            s_Pending.RemoveAll(p => p.frames <= 0);
            for (int i = 0; i < s_Pending.Count; i++) s_Pending[i] = (s_Pending[i].frames - 1, s_Pending[i].apply);
            foreach (var p in due) p.apply();
            s_Touches = s_NextTouches;
            s_NextTouches = new Touch[0];
            s_InputString = s_NextString;
            s_NextString = "";
            s_Scroll = s_NextScroll;
            s_NextScroll = Vector2.zero;
        }

        internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); s_MouseDelta = Vector3.zero; }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Pending.Clear(); s_Axes.Clear();
            s_Touches = s_NextTouches = new Touch[0];
            s_InputString = s_NextString = "";
            s_MousePosition = s_MouseDelta = Vector3.zero;
            s_Scroll = s_NextScroll = Vector2.zero;
        }
    }
}
