// Stand-in for the engine's input (the old Input class, the new input system's Mouse, Cursor)
// and the key codes: all of it reads the hands that StubEngine.SetKey and MousePosition give it,
// as turned into this frame's state by StubEngine.BeginFrame.
namespace UnityEngine
{
    /// <summary>
    /// Only part of Unity's key codes are defined in this stub.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => StubEngine.Held(key);
        public static bool GetKeyDown(KeyCode key) => StubEngine.Held(key) && !StubEngine.WasHeld(key);
        public static bool GetKeyUp(KeyCode key) => !StubEngine.Held(key) && StubEngine.WasHeld(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => StubEngine.MousePosition;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        /// <summary>
        /// Mouse.current is never null in this stub. In the Input System, it is null when no mouse
        /// is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
        public ButtonControl rightButton { get; } = new ButtonControl(KeyCode.Mouse1);
        public ButtonControl middleButton { get; } = new ButtonControl(KeyCode.Mouse2);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        public Vector2 ReadValue() => StubEngine.MousePosition;
    }

    public class ButtonControl
    {
        private readonly KeyCode _key;
        internal ButtonControl(KeyCode key) { _key = key; }
        public bool isPressed => Input.GetKey(_key);
        public bool wasPressedThisFrame => Input.GetKeyDown(_key);
    }
}
