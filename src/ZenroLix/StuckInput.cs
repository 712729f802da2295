using Il2Cpp;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ZenroLix;

/* A WATCHDOG FOR A STUCK TYPING STATE.
   When something leaves the game (or the key suppression shared with the
   other mods) believing the player is still typing, keys stop working.

   This checks twice a second, only ever clears when the player is provably
   not doing anything else (no UI element open, cursor locked and hidden, no
   text box focused) and the state has lasted at least two seconds, and only
   logs the first five times it clears. */
internal static class StuckInput
{
    private static float _next;
    private static int _fixed;
    /// <summary>
    /// A value of -1 means the typing state is not currently being timed.
    /// </summary>
    private static float _since = -1f;

    public static void Update()
    {
        if (Time.unscaledTime < _next) return;
        // Checks every half second.
        _next = Time.unscaledTime + 0.5f;
        try
        {
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            // Either flag counts as typing, and both are cleared together.
            bool typing = GameInput.IsTyping || FybCommon.Keys.Suppressed;
            if (!typing || cam == null || cam.ActiveUIElementCount != 0
                || Cursor.lockState != CursorLockMode.Locked || Cursor.visible
                || TextBoxInUse())
                { _since = -1f; return; }
            // The state has to last two seconds before it counts as stuck;
            // real typing ends or opens something in that time.
            if (_since < 0f) { _since = Time.unscaledTime; return; }
            if (Time.unscaledTime - _since < 2f) return;
            // Timing restarts here, so a further clear needs another two seconds of stuck state.
            _since = -1f;
            var fixes = new System.Collections.Generic.List<string>();
            if (typing)
            {
                GameInput.IsTyping = false;
                FybCommon.Keys.Suppressed = false;
                // The linked mod is only told when present. Its failure is ignored, so the local
                // flags still end up cleared.
                try { if (FybCommon.FybLink.Present) FybCommon.FybLink.Suppress(false); } catch { }
                fixes.Add("typing");
            }
            // The counter keeps rising past five; only the logging stops.
            if (fixes.Count > 0 && ++_fixed <= 5)
                Kit.Log?.Msg("Input: something left the game thinking you were still typing ("
                    + string.Join(", ", fixes) + "); cleared so you can use things again.");
        }
        catch { /* nothing to check this time */ }
    }

    // A text box that has focus is being typed in; it must not be touched.
    private static bool TextBoxInUse()
    {
        try
        {
            var es = EventSystem.current;
            var go = es != null ? es.currentSelectedGameObject : null;
            if (go == null) return false;
            var tmp = go.GetComponent<TMP_InputField>();
            if (tmp != null && tmp.isFocused) return true;
            var iui = go.GetComponent<InputField>();
            if (iui != null && iui.isFocused) return true;
        }
        catch { }
        return false;
    }
}
