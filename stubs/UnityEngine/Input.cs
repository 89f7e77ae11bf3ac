// Stand-in for Unity's Input: keys, mouse and touches are set by the host between frames
// (PressKey/HoldKey/Press); a key pressed is "down" for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304, LeftControl = 306, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly List<KeyCode> queuedPresses = new List<KeyCode>();
        private static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        private static KeyCode KeyFromName(string name) { KeyCode k; return System.Enum.TryParse(name, true, out k) ? k : KeyCode.None; }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

        /// <summary>Host: the key is pressed and released during the next frame.</summary>
        public static void PressKey(KeyCode key) { queuedPresses.Add(key); }

        /// <summary>Host: keeps the key held from the next frame on, or releases it.</summary>
        public static void HoldKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) down.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }

        /// <summary>Host: a finger, and the mouse's left button, goes down at the screen position from the next frame on
        /// (or moves there, if it is down), or comes up there.</summary>
        public static void Press(Vector2 position, bool pressed)
        {
            bool wasPressed = touchList.Count > 0;
            mousePosition = position;
            HoldKey(KeyCode.Mouse0, pressed);
            if (!pressed && !wasPressed) return;
            touchList.Clear();
            touchList.Add(new Touch { position = position, phase = !pressed ? TouchPhase.Ended : wasPressed ? TouchPhase.Moved : TouchPhase.Began });
        }

        internal static void BeginFrame()
        {
            foreach (KeyCode key in queuedPresses) { down.Add(key); up.Add(key); }
            queuedPresses.Clear();
        }

        /// <summary>A touch that began or moved is stationary from the next frame on; one that ended is gone.</summary>
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < touchList.Count; i++) touchList[i] = new Touch { position = touchList[i].position, phase = TouchPhase.Stationary };
        }

        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); queuedPresses.Clear(); touchList.Clear(); }
    }
}
