// A plain stand-in for the Unity engine, written for this project: keyboard, mouse, cursor and
// screen. There is no device: the typed commands (Commands.cs) say which keys are down each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, where Unity reports the size of the actual game view or
        /// window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        static bool[] mouse = new bool[3];
        static readonly bool[] mouseNext = new bool[3];
        static float mouseX, mouseY, scroll, nextX, nextY, nextScroll;

        /// <summary>The keys and mouse buttons held from the next frame on, until changed.</summary>
        internal static void Hold(IEnumerable<KeyCode> keys, int mouseButton = -1)
        {
            next.Clear();
            next.UnionWith(keys);
            for (int i = 0; i < 3; i++) mouseNext[i] = i == mouseButton;
        }

        /// <summary>Mouse motion and wheel for the next frame only.</summary>
        internal static void Move(float dx, float dy, float wheel)
        {
            nextX = dx; nextY = dy; nextScroll = wheel;
        }

        internal static void BeginFrame()
        {
            held = new HashSet<KeyCode>(next);
            mouse = (bool[])mouseNext.Clone();
            mouseX = nextX; mouseY = nextY; scroll = nextScroll;
            nextX = nextY = nextScroll = 0;
        }

        internal static void EndFrame()
        {
            previous = held;
        }

        internal static void Reset()
        {
            next.Clear();
            held.Clear();
            previous.Clear();
            for (int i = 0; i < 3; i++) mouseNext[i] = mouse[i] = false;
            nextX = nextY = nextScroll = mouseX = mouseY = scroll = 0;
        }

        /// <summary>
        /// Always the centre of that fixed screen here; Unity gives the pointer's position in
        /// pixels.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetMouseButton(int button) => mouse[button];
        /// <summary>
        /// Only Jump, on Space, is a button here and any other name gives false, where Unity throws
        /// for a button that is not set up.
        /// </summary>
        public static bool GetButtonDown(string name) => name == "Jump" && GetKeyDown(KeyCode.Space);

        static float Pair(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt) =>
            (GetKey(plus) || GetKey(plusAlt) ? 1 : 0) - (GetKey(minus) || GetKey(minusAlt) ? 1 : 0);

        /// <summary>
        /// An unknown axis gives 0 here where Unity throws, and Horizontal and Vertical jump
        /// straight to -1, 0 or 1, without the smoothing of Unity's default axes.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return mouseX;
                case "Mouse Y": return mouseY;
                case "Mouse ScrollWheel": return scroll;
                default: return 0;
            }
        }
    }
}
