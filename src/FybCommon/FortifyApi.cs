// FybCommon: the author's common layer, shared across the author's mods (each mod compiles its
// own copy). FortifyApi is its face to the game: whether we're in game and hosting, keys, hints
// and notifications, menus that take the mouse, drawing, the mod's data kept in the save, and
// holding characters where they are put.
using System.Text.Json;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace FybCommon;

/* ONE CALL FOR EACH THING THE AUTHOR'S MODS ASK OF THE GAME.
   The mod's data is text by key, kept as a small JSON file per mod id in
   the loaded save's folder. It is read when the game scene loads, before
   the mod's own load, and written when the game saves: BeforeSave is raised
   first, so a mod can hand over its latest values, then the file is
   written. SetData alone writes nothing; what the game doesn't save is lost
   with it, as the game's own progress is. */
internal static class FortifyApi
{
    private static string _id = "mod";
    private static MelonLogger.Instance _log;
    private static MelonPreferences_Entry<bool> _devKeys;
    private static string _hint, _notifyIcon;
    /// <summary>Our menus that are open; the player gets look and movement back when the last closes.</summary>
    private static readonly HashSet<string> Menus = new HashSet<string>();
    private static Dictionary<string, string> _data = new Dictionary<string, string>();
    private static readonly Dictionary<string, Func<Vector3, bool>> Shelters = new Dictionary<string, Func<Vector3, bool>>();
    /// <summary>Each pinned rigidbody's own kinematic flag, given back when it is let go.</summary>
    private static readonly Dictionary<IntPtr, bool> WasKinematic = new Dictionary<IntPtr, bool>();
    private static SaveManager _hooked;

    /// <summary>Raised when the game starts saving, before this mod's data is written.</summary>
    public static event Action BeforeSave;

    // The dev keys setting lives in the mod's own category.
    public static void Init(string modId, MelonLogger.Instance log)
    {
        _id = modId;
        _log = log;
        var cat = MelonPreferences.GetCategory(modId) ?? MelonPreferences.CreateCategory(modId, modId);
        _devKeys = cat.CreateEntry("DevKeys", false, "Developer keys", "Turns on the keys for testing. Leave off to play.");
    }

    /// <summary>The game scene is up and the local player is in it.</summary>
    public static bool InGame
    {
        get
        {
            try { return SceneManager.GetActiveScene().name == "Main" && Player.Local != null; }
            catch { return false; }
        }
    }

    /// <summary>In a co-op lobby, and not its host.</summary>
    public static bool IsGuest
    {
        get
        {
            try { var l = Singleton<Lobby>.Instance; return l != null && l.IsInLobby && !l.IsHost; }
            catch { return false; }
        }
    }

    /// <summary>This save's data has been read, and stays until the game scene goes.</summary>
    public static bool DataReady { get; private set; }

    public static bool DevKeys => _devKeys != null && _devKeys.Value;

    /// <summary>The game's interact key.</summary>
    public static KeyCode UseKey => KeyCode.E;

    // Keys mean nothing while the player types, in the game or in one of our boxes.
    private static bool Blocked
    {
        get
        {
            try { return GameInput.IsTyping || Keys.Suppressed; }
            catch { return Keys.Suppressed; }
        }
    }

    public static bool KeyDown(KeyCode k) => !Blocked && Input.GetKeyDown(k);
    public static bool KeyHeld(KeyCode k) => !Blocked && Input.GetKey(k);

    /// <summary>Shows text at the bottom of the screen at the next Host.DrawHint. Null or empty
    /// leaves an earlier hint of this frame standing.</summary>
    public static void Hint(string text)
    {
        if (!string.IsNullOrEmpty(text)) _hint = text;
    }

    // The hint to draw now, forgotten once taken.
    internal static string TakeHint()
    {
        string h = _hint;
        _hint = null;
        return h;
    }

    /// <summary>The item whose icon our notifications show.</summary>
    public static void SetNotifyIcon(string itemId) { _notifyIcon = itemId; }

    public static void Notify(string title, string text)
    {
        Sprite icon = null;
        // Without the item (not registered yet), the notification goes without an icon.
        try { if (_notifyIcon != null) { var def = Registry.GetItem(_notifyIcon); if (def != null) icon = def.Icon; } } catch { }
        try
        {
            var n = Singleton<NotificationsManager>.Instance;
            if (n != null) n.SendNotification(title, text, icon, 5f, true);
        }
        catch (Exception e) { _log?.Warning("Couldn't show a notification: " + e.Message); }
    }

    /// <summary>A menu of ours takes the game's focus: the cursor is free, and the player can
    /// neither look nor move while any of them is open.</summary>
    public static void OpenMenu(string id)
    {
        if (!Menus.Add(id)) return;
        try
        {
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam != null) { cam.AddActiveUIElement(id); cam.SetCanLook(false); cam.FreeMouse(); }
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (mv != null) mv.CanMove = false;
        }
        catch { }
    }

    public static void CloseMenu(string id)
    {
        if (!Menus.Remove(id)) return;
        try
        {
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam != null) cam.RemoveActiveUIElement(id);
            // Another of ours still open keeps the focus.
            if (Menus.Count > 0) return;
            if (cam != null) { cam.SetCanLook(true); cam.LockMouse(); }
            var mv = PlayerSingleton<PlayerMovement>.Instance;
            if (mv != null) mv.CanMove = true;
        }
        catch { }
    }

    public static void UiFill(Rect r, Color c) => ZenroLix.Ui.Fill(r, c);
    public static void UiFrame(Rect r, Color c, float t = 2f) => ZenroLix.Ui.Frame(r, c, t);
    public static void UiText(Rect r, string s, int size, Color c, TextAnchor a = TextAnchor.MiddleCenter, bool bold = true)
        => ZenroLix.Ui.Text(r, s, size, c, a, bold);
    public static bool UiButton(Rect r, string label, bool enabled = true, bool selected = false, int size = 17)
        => ZenroLix.Ui.Button(r, label, enabled, selected, size);

    public static string GetData(string key) => key != null && _data.TryGetValue(key, out var v) ? v : null;

    public static void SetData(string key, string value)
    {
        if (value == null) _data.Remove(key);
        else _data[key] = value;
    }

    // <save folder>/Mods/<mod id>.json; null with no save loaded.
    private static string DataFile()
    {
        string dir = null;
        try { var lm = Singleton<LoadManager>.Instance; if (lm != null) dir = lm.LoadedGameFolderPath; } catch { }
        return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "Mods", _id + ".json");
    }

    // At scene load, before the mod's own load: this save's data, and the hook
    // that writes it when the game saves.
    internal static void ReadData()
    {
        _data = new Dictionary<string, string>();
        HookSave();
        try
        {
            string f = DataFile();
            if (f != null && File.Exists(f))
                _data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) ?? new Dictionary<string, string>();
        }
        catch (Exception e) { _log?.Warning("Couldn't read this save's data (" + e.Message + "); starting without it."); }
        DataReady = true;
    }

    // The game scene went: its data, menus and pinned bodies go with it.
    internal static void SceneGone()
    {
        DataReady = false;
        _data = new Dictionary<string, string>();
        Menus.Clear();
        WasKinematic.Clear();
        _hint = null;
    }

    // The save manager lives across scenes; it is hooked once, and again only
    // if the game made a new one.
    private static void HookSave()
    {
        try
        {
            var sm = Singleton<SaveManager>.Instance;
            if (sm == null || sm == _hooked) return;
            sm.onSaveStart.AddListener(new UnityAction(OnSaveStart));
            _hooked = sm;
        }
        catch (Exception e) { _log?.Warning("Couldn't hook the game's saving (" + e.Message + "); this mod's data won't be saved."); }
    }

    private static void OnSaveStart()
    {
        try { BeforeSave?.Invoke(); }
        catch (Exception e) { _log?.Warning("Before saving: " + e.Message); }
        // Nothing read means nothing to write: an empty file must not replace the save's data.
        if (!DataReady) return;
        try
        {
            string f = DataFile();
            if (f == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, JsonSerializer.Serialize(_data, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception e) { _log?.Warning("Couldn't save this mod's data: " + e.Message); }
    }

    /// <summary>Marks a place as indoors for the author's mods; inside tells whether a point is in it.</summary>
    public static void AddShelter(string id, Func<Vector3, bool> inside) { Shelters[id] = inside; }
    public static void RemoveShelter(string id) { Shelters.Remove(id); }

    /// <summary>While on, the body stays where it is put: its rigidbodies are kinematic and its
    /// agent stopped. Off gives the rigidbodies their own setting back.</summary>
    public static void Pin(GameObject go, bool on)
    {
        if (go == null) return;
        foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true))
        {
            if (on)
            {
                // Pinning twice keeps the first remembered setting.
                if (!WasKinematic.ContainsKey(rb.Pointer)) WasKinematic[rb.Pointer] = rb.isKinematic;
                rb.isKinematic = true;
            }
            else if (WasKinematic.Remove(rb.Pointer, out bool was)) rb.isKinematic = was;
        }
        foreach (var agent in go.GetComponentsInChildren<NavMeshAgent>(true))
            try { agent.isStopped = on; } catch { /* an agent off the mesh can't be told */ }
    }

    /// <summary>The character is drawn however far away it stands.</summary>
    public static void KeepDrawn(Il2CppScheduleOne.NPCs.NPC npc)
    {
        if (npc == null) return;
        foreach (var r in npc.GetComponentsInChildren<SkinnedMeshRenderer>(true)) r.updateWhenOffscreen = true;
    }
}
