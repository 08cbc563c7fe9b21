// Stand-in for UnityEngine (Unity engine): Input (keys, mouse buttons, position and wheel as the host sets them per frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttons = new HashSet<int>();
        private static readonly HashSet<int> buttonsDown = new HashSet<int>();
        private static readonly HashSet<int> buttonsUp = new HashSet<int>();
        private static Vector3 lastMouse;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool mousePresent => true;

        internal static void BeginFrame()
        {
            down.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
            foreach (KeyCode k in Host.pendingDown)
            {
                held.Add(k);
                down.Add(k);
            }
            foreach (KeyCode k in Host.pendingUp)
            {
                held.Remove(k);
            }
            foreach (int b in Host.pendingButtonDown)
            {
                buttons.Add(b);
                buttonsDown.Add(b);
            }
            foreach (int b in Host.pendingButtonUp)
            {
                if (buttons.Remove(b))
                {
                    buttonsUp.Add(b);
                }
            }
            Host.pendingDown.Clear();
            Host.pendingUp.Clear();
            Host.pendingButtonDown.Clear();
            Host.pendingButtonUp.Clear();
            mouseScrollDelta = new Vector2(0, Host.pendingScroll);
            Host.pendingScroll = 0;
            lastMouse = mousePosition;
            mousePosition = Host.MousePosition;
        }

        internal static void Clear()
        {
            held.Clear();
            down.Clear();
            buttons.Clear();
            buttonsDown.Clear();
            buttonsUp.Clear();
            mousePosition = Vector3.zero;
            lastMouse = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetMouseButton(int button) => buttons.Contains(button);

        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);

        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        public static float GetAxis(string axisName)
        {
            // Any axis name other than the three handled here gives 0 in this stub, unlike Unity,
            // which throws an ArgumentException for an axis that is not set up in its input
            // settings.
            switch (axisName)
            {
                case "Mouse X":
                    return (mousePosition.x - lastMouse.x) * 0.1f;
                case "Mouse Y":
                    return (mousePosition.y - lastMouse.y) * 0.1f;
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y * 0.1f;
                default:
                    return 0;
            }
        }
    }
}
