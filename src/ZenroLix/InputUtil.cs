using UnityEngine;

namespace ZenroLix;

/* The mouse buttons, 0 left, 1 right, 2 middle. The old input is asked
   first; where it throws (a game built for the new input system only), the
   new input system's mouse answers instead, as in Ui.MouseGui. */
internal static class InputUtil
{
    /// <summary>True on the frame the button went down.</summary>
    public static bool MouseDown(int button)
    {
        try { return Input.GetMouseButtonDown(button); }
        catch { /* not available here */ }
        try { var b = Button(button); return b != null && b.wasPressedThisFrame; }
        catch { return false; }
    }

    /// <summary>True while the button is held.</summary>
    public static bool MouseHeld(int button)
    {
        try { return Input.GetMouseButton(button); }
        catch { /* not available here */ }
        try { var b = Button(button); return b != null && b.isPressed; }
        catch { return false; }
    }

    private static UnityEngine.InputSystem.Controls.ButtonControl Button(int button)
    {
        var m = UnityEngine.InputSystem.Mouse.current;
        if (m == null) return null;
        return button == 0 ? m.leftButton : button == 1 ? m.rightButton : button == 2 ? m.middleButton : null;
    }
}
