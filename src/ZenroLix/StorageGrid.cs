using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ZenroLix;

/* THE STORAGE SCREEN, WIDER THAN FOUR COLUMNS.
   The game shows every container through the same storage screen. Columns
   lays its slot grid out with a fixed number of columns and moves the close
   button down below the last row; Restore puts the grid and the button back
   the way they were found. The screen's Open, Close and CloseMenu are hooked
   so that whatever is opened next starts from the game's own layout. */
internal static class StorageGrid
{

    /// <summary>
    /// The original layout is saved only on the first change. A second Columns call before Restore
    /// therefore can't overwrite it with our own values.
    /// </summary>
    private static bool _changed, _btnMoved;
    private static bool _patched;
    private static GridLayoutGroup.Constraint _constraintWas;
    private static int _countWas;
    private static Vector2 _btnWas;

    public static void Patch(HarmonyLib.Harmony h)
    {
        // Hooks are applied once. A null Harmony instance leaves the screen unhooked and can be
        // retried later.
        if (_patched || h == null) return;
        _patched = true;
        try
        {
            var pre = new HarmonyMethod(typeof(StorageGrid), nameof(Before));
            int hooked = 0;
            foreach (var m in AccessTools.GetDeclaredMethods(typeof(Il2CppScheduleOne.UI.StorageMenu)))
            {
                if (m.Name != "Open" && m.Name != "Close" && m.Name != "CloseMenu") continue;
                h.Patch(m, prefix: pre);
                hooked++;
            }
            if (hooked == 0) Kit.Log?.Warning("Storage screen: nothing to hook, so its layout is put back when ours closes only.");
        }
        catch (Exception e) { Kit.Log?.Warning("Storage screen: " + e.Message); }
    }

    // Runs before the screen opens or closes, so a layout changed for one
    // container is not carried over to the next.
    private static void Before() => Restore();

    /// <summary>Lay a container out this wide, and move its close button down below the new bottom row so the two don't overlap.</summary>
    public static void Columns(Il2CppScheduleOne.UI.StorageMenu? menu, int cols, int slots)
    {
        var grid = menu?.SlotGridLayout;
        if (grid == null || cols < 1) return;
        if (!_changed) { _constraintWas = grid.constraint; _countWas = grid.constraintCount; _changed = true; }
        // For example, 10 slots in 4 columns make 3 rows, so the button moves down 2 × (cell
        // height + spacing).
        int rows = Mathf.CeilToInt(slots / (float)cols);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = cols;
        var close = menu.CloseButtonContainer;
        if (close == null) return;
        if (!_btnMoved) { _btnWas = close.anchoredPosition; _btnMoved = true; }
        // The offset is measured from the saved original, not the current position, so repeated
        // calls don't push the button further down.
        close.anchoredPosition = _btnWas - new Vector2(0, Mathf.Max(0, rows - 1) * (grid.cellSize.y + grid.spacing.y));
    }

    /// <summary>Put the game's grid and close button back the way they were found, if we changed them; safe to call any time.</summary>
    public static void Restore()
    {
        if (!_changed && !_btnMoved) return;
        try
        {
            var m = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance;
            var grid = m != null ? m.SlotGridLayout : null;
            if (_changed && grid != null) { grid.constraint = _constraintWas; grid.constraintCount = _countWas; }
            var close = m != null ? m.CloseButtonContainer : null;
            if (_btnMoved && close != null) close.anchoredPosition = _btnWas;
        }
        catch { /* the screen may already be gone */ }
        // The flags are cleared even when restoring threw. This stops stale saved values from
        // being applied to a later screen.
        _changed = false; _btnMoved = false;
    }
}
