// The start: stands in for the game's executable and its mod loader. The loader's part finds the
// mods in Mods/ beside this binary and starts them; the game's part boots the game stand-in
// (StubWorld), loads the save and runs frames; typed commands are the player's hands.
using System.Globalization;
using System.Reflection;
using Il2CppScheduleOne;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;

namespace Game
{
    public static class Session
    {
        public const float FrameTime = 1f / 30f;
        // The disabled grey that the kit's Ui draws a greyed-out button's label in.
        private static readonly Color Greyed = new Color(0.5f, 0.5f, 0.55f);

        private static readonly List<MelonMod> Mods = new();
        private static List<DrawnText> _drawn = new();
        private static string _saveDir;
        private static bool _started;

        /// <summary>Every text drawn on the last frame.</summary>
        public static IReadOnlyList<DrawnText> Drawn => _drawn;

        /// <summary>Starts everything once: the game, the mods, the main menu, then the save.</summary>
        public static void Start(string saveDir = null, string userDataDir = null)
        {
            if (_started) return;
            _started = true;
            if (userDataDir != null) MelonEnvironment.UserDataDirectory = userDataDir;
            _saveDir = saveDir ?? Path.Combine(MelonEnvironment.UserDataDirectory, "Save");
            StubWorld.Notified += (title, text) => Console.Out.WriteLine($"[Notification] {title} - {text}");
            StubEngine.SoundPlayed += (clip, at) =>
                Console.Out.WriteLine($"[Sound] {clip} at ({at.x:F1}, {at.y:F1}, {at.z:F1})");
            StubWorld.Boot();
            LoadMods(Path.Combine(AppContext.BaseDirectory, "Mods"));
            Frame();
            Load();
        }

        // The loader's part: each DLL in Mods/ (the copy already in the process where there is one),
        // its MelonInfo class created, given its logger and Harmony, and initialised.
        private static void LoadMods(string dir)
        {
            var log = new MelonLogger.Instance("MelonLoader");
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.dll") : Array.Empty<string>();
            foreach (var file in files)
            {
                Assembly asm;
                try { asm = Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch { asm = Assembly.LoadFrom(file); }
                var info = asm.GetCustomAttribute<MelonInfoAttribute>();
                if (info == null) continue;
                var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
                mod.LoggerInstance = new MelonLogger.Instance(info.Name);
                mod.HarmonyInstance = new HarmonyLib.Harmony(asm.GetName().Name);
                log.Msg($"Melon loaded: {info.Name} v{info.Version} by {info.Author}");
                Mods.Add(mod);
                Call(mod, mod.OnInitializeMelon);
            }
            if (Mods.Count == 0) log.Msg("No mods found in " + dir);
        }

        private static void Call(MelonMod mod, Action step)
        {
            try { step(); }
            catch (Exception e) { mod.LoggerInstance.Error(e.ToString()); }
        }

        /// <summary>One frame of game time, in the order the game and loader run it.</summary>
        public static void Frame()
        {
            StubEngine.BeginFrame(FrameTime);
            StubWorld.Tick(FrameTime);
            foreach (var m in Mods) Call(m, m.OnUpdate);
            MelonCoroutines.Process();
            foreach (var m in Mods) Call(m, m.OnLateUpdate);
            StubEngine.BeginGUI();
            foreach (var m in Mods) Call(m, m.OnGUI);
            StubEngine.EndGUI();
            _drawn = StubEngine.Drawn.ToList();
            StubEngine.EndFrame();
        }

        private static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        // Back to the main menu, with a frame for the mods to see the game scene go.
        private static void Unload()
        {
            if (Il2CppScheduleOne.PlayerScripts.Player.Local == null) return;
            StubWorld.UnloadGame();
            Frame();
        }

        private static void Load()
        {
            Unload();
            StubWorld.LoadGame(_saveDir);
            Frame();
        }

        /// <summary>The last frame's texts as `screen` prints them, greyed-out ones marked.</summary>
        public static List<string> Screen() => _drawn.Select(d => d.Text.Replace("\n", " | ") +
            (Mathf.Abs(d.Color.r - Greyed.r) + Mathf.Abs(d.Color.g - Greyed.g) + Mathf.Abs(d.Color.b - Greyed.b) < 0.02f
                ? "  (greyed)" : "")).ToList();

        /// <summary>Runs one command line; false when it is quit.</summary>
        public static bool Run(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line[..hash];
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = line.Trim()[words[0].Length..].Trim();
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "wait": Frames((int)Math.Round(Num(words, 1) * 30f)); break;
                    case "at": StubWorld.PutPlayer(new Vector3(Num(words, 1), Num(words, 2), Num(words, 3))); break;
                    case "look": StubWorld.LookAt(new Vector3(Num(words, 1), Num(words, 2), Num(words, 3))); break;
                    case "press": Press(Key(words)); break;
                    case "hold": StubEngine.SetKey(Key(words), true); break;
                    case "release": StubEngine.SetKey(Key(words), false); break;
                    case "click": Click(rest); break;
                    case "screen":
                        var texts = Screen();
                        if (texts.Count == 0) Console.Out.WriteLine("  (nothing drawn)");
                        foreach (var t in texts) Console.Out.WriteLine("  " + t);
                        break;
                    case "status": Console.Out.WriteLine(StubWorld.Status()); break;
                    case "cash": StubWorld.SetCash(Num(words, 1)); break;
                    case "fill": StubWorld.FillInventory(); break;
                    case "empty": StubWorld.EmptyInventory(); break;
                    case "save": StubWorld.Save(); break;
                    case "menu": Unload(); break;
                    case "load": Load(); break;
                    case "guest": StubWorld.JoinAsGuest(ulong.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "quit": return false;
                    default: Console.Out.WriteLine("Unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or OverflowException)
            {
                Console.Out.WriteLine($"Bad command \"{line.Trim()}\": {e.Message}");
            }
            return true;
        }

        // Puts the mouse on the centre of the text drawn last frame (GUI rects are top-left origin),
        // presses the left button for a frame and lets it go on the next.
        private static void Click(string text)
        {
            var hit = _drawn.LastOrDefault(d => d.Text == text);
            if (hit == null) { Console.Out.WriteLine($"No \"{text}\" on the screen."); return; }
            StubEngine.MousePosition = new Vector2(hit.Rect.center.x, UnityEngine.Screen.height - hit.Rect.center.y);
            Press(KeyCode.Mouse0);
        }

        // Down for a frame, then let go for a frame, so a press right after is a new press.
        private static void Press(KeyCode key)
        {
            StubEngine.SetKey(key, true);
            Frame();
            StubEngine.SetKey(key, false);
            Frame();
        }

        private static float Num(string[] words, int i) => float.Parse(words[i], CultureInfo.InvariantCulture);

        private static KeyCode Key(string[] words) => Enum.Parse<KeyCode>(words[1], true);
    }
}
