using FybCommon;
using MelonLoader;
using UnityEngine;

namespace ZenroLix;

/* WHAT A MOD BUILT ON THE KIT CALLS EACH FRAME.
   Init wires the kit to the mod at start. Update, once a frame, keeps the
   kit's own work going (the mouse for Ui, item registration, shops, icons,
   the stuck-typing watchdog) and tells the mod when the game scene comes
   and goes: it is in game once the "Main" scene is active with a local
   player, and out of it when either goes. The save's mod data is read
   before the mod's `loaded` runs, so the mod finds it there. */
internal static class Host
{
    /// <summary>Set by the mod once its own start went through; until then Update answers false.</summary>
    public static bool Ok;

    private static Action _loaded, _unloaded;
    private static bool _inGame, _iconsStarted;

    public static void Init(MelonMod mod, string id, string title, string prefix, string[] stores, Action loaded, Action unloaded)
    {
        Kit.Log = mod.LoggerInstance;
        Kit.Prefix = prefix ?? "";
        Kit.Stores = stores ?? new string[0];
        _loaded = loaded;
        _unloaded = unloaded;
        // The mod's own category; the mod adds its entries to the same one.
        var cat = MelonPreferences.GetCategory(id) ?? MelonPreferences.CreateCategory(id, title);
        Kit.PriceEntry = cat.CreateEntry("PriceMultiplier", 1f, "Item price multiplier",
            "Multiplies the price of every item this mod sells. 1 = normal.");
        FortifyApi.Init(id, Kit.Log);
        StorageGrid.Patch(mod.HarmonyInstance);
    }

    /// <summary>True when the mod should run this frame: it started and the game is loaded.</summary>
    public static bool Update()
    {
        Ui.Capture();
        if (!Ok) return false;
        bool inGame = FortifyApi.InGame;
        if (inGame && !_inGame)
        {
            _inGame = true;
            FortifyApi.ReadData();
            Registration.ResetForNewScene();
            // Icons are tried again in each game; RenderIcons ends at once when they're done.
            _iconsStarted = false;
            try { _loaded?.Invoke(); }
            catch (Exception e) { Kit.Log?.Error("Loading into the game failed: " + e); }
        }
        else if (!inGame && _inGame)
        {
            _inGame = false;
            try { _unloaded?.Invoke(); }
            catch (Exception e) { Kit.Log?.Error("Leaving the game failed: " + e); }
            FortifyApi.SceneGone();
        }

        Registration.TryRegister();
        if (inGame) Registration.TryAddToShops();
        if (inGame && Registration.Registered && !_iconsStarted)
        {
            _iconsStarted = true;
            MelonCoroutines.Start(Registration.RenderIcons());
        }
        StuckInput.Update();
        return inGame;
    }

    /// <summary>The hint handed to FortifyApi.Hint, at the bottom centre. It is
    /// drawn once: a hint that should stay is handed again every frame.</summary>
    public static void DrawHint()
    {
        string hint = FortifyApi.TakeHint();
        if (string.IsNullOrEmpty(hint)) return;
        float w = Mathf.Min(760f, Screen.width - 40f);
        var r = new Rect((Screen.width - w) / 2f, Screen.height - 150f, w, 44f);
        Ui.Fill(r, new Color(0f, 0f, 0f, 0.6f));
        Ui.Text(r, hint, 18, Color.white);
    }
}
