// Stand-in for the Unity engine: Input (keys, mouse, touches, the default "Cancel" and "Submit" buttons), fed by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        int m_FingerId;
        Vector2 m_Position;
        Vector2 m_PositionDelta;
        TouchPhase m_Phase;
        int m_TapCount;

        public int fingerId { get { return m_FingerId; } set { m_FingerId = value; } }
        public Vector2 position { get { return m_Position; } set { m_Position = value; } }
        public Vector2 deltaPosition { get { return m_PositionDelta; } set { m_PositionDelta = value; } }
        public TouchPhase phase { get { return m_Phase; } set { m_Phase = value; } }
        public int tapCount { get { return m_TapCount; } set { m_TapCount = value; } }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static Vector3 s_mousePosition;

        // The buttons of Unity's default input settings that the stand-in knows.
        static readonly Dictionary<string, KeyCode[]> s_buttons = new Dictionary<string, KeyCode[]>
        {
            { "Cancel", new[] { KeyCode.Escape } },
            { "Submit", new[] { KeyCode.Return } },
        };

        // As in Unity, the first touch also moves the mouse and presses its left button.
        public static bool simulateMouseWithTouches = true;

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(mouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(mouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(mouseKey(button)); }

        static KeyCode mouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index " + button + ".");
            return KeyCode.Mouse0 + button;
        }

        public static bool GetButton(string buttonName) { return button(buttonName).Any(GetKey); }
        public static bool GetButtonDown(string buttonName) { return button(buttonName).Any(GetKeyDown); }
        public static bool GetButtonUp(string buttonName) { return button(buttonName).Any(GetKeyUp); }

        static KeyCode[] button(string name)
        {
            KeyCode[] keys;
            // Any name other than "Cancel" or "Submit" throws here, unlike Unity, whose default
            // input settings also define buttons such as "Fire1" and "Jump".
            if (name == null || !s_buttons.TryGetValue(name, out keys))
                throw new ArgumentException("Input Button " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            return keys;
        }

        public static bool anyKey { get { return s_held.Count > 0; } }
        public static bool anyKeyDown { get { return s_down.Count > 0; } }

        public static Vector3 mousePosition { get { return s_mousePosition; } }

        public static int touchCount { get { return s_touches.Count; } }
        public static Touch[] touches { get { return s_touches.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }

        // The host's side. A press or release shows in GetKeyDown/GetKeyUp during the next frame only.
        internal static void pressKey(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        internal static void releaseKey(KeyCode key)
        {
            if (s_held.Remove(key)) s_up.Add(key);
        }

        internal static void setMousePosition(Vector2 position)
        {
            s_mousePosition = new Vector3(position.x, position.y, 0f);
        }

        internal static void pressMouse(int button) { pressKey(mouseKey(button)); }
        internal static void releaseMouse(int button) { releaseKey(mouseKey(button)); }

        // Replaces the touches for the next frame as they are given.
        internal static void setTouches(Touch[] touches)
        {
            s_touches.Clear();
            s_touches.AddRange(touches ?? new Touch[0]);
        }

        internal static void beginTouch(int fingerId, Vector2 position)
        {
            Touch t = new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began, tapCount = 1 };
            int i = s_touches.FindIndex(x => x.fingerId == fingerId);
            if (i >= 0) s_touches[i] = t; else s_touches.Add(t);
            if (simulateMouseWithTouches && s_touches[0].fingerId == fingerId)
            {
                setMousePosition(position);
                pressMouse(0);
            }
        }

        internal static void moveTouch(int fingerId, Vector2 position)
        {
            int i = s_touches.FindIndex(x => x.fingerId == fingerId);
            if (i < 0) return;
            Touch t = s_touches[i];
            t.deltaPosition = position - t.position;
            t.position = position;
            if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
            s_touches[i] = t;
            if (simulateMouseWithTouches && i == 0) setMousePosition(position);
        }

        internal static void endTouch(int fingerId)
        {
            int i = s_touches.FindIndex(x => x.fingerId == fingerId);
            if (i < 0) return;
            Touch t = s_touches[i];
            t.phase = TouchPhase.Ended;
            t.deltaPosition = Vector2.zero;
            s_touches[i] = t;
            if (simulateMouseWithTouches && i == 0) releaseMouse(0);
        }

        // After each frame: the this-frame sets are emptied, ended touches go and the others stand still.
        internal static void endFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_touches.Count; i++)
            {
                Touch t = s_touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_touches[i] = t;
            }
        }

        internal static void reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_touches.Clear();
            s_mousePosition = Vector3.zero;
        }
    }
}
