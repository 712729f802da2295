// Stand-in for the engine's player loop: StubEngine is the driver the start and the game
// stand-in call (frames, the player's keys and mouse, GUI passes, deferred destroys, scenes,
// sounds), and Time, Screen and UnityEvent read or raise what it drives.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>A text GUI.Label drew, with its style's text colour.</summary>
    public record DrawnText(Rect Rect, string Text, Color Color);

    public static class StubEngine
    {
        private static readonly HashSet<KeyCode> Hand = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _was = new HashSet<KeyCode>();
        private static readonly List<(Object Obj, float At)> Doomed = new List<(Object, float)>();
        private static readonly List<(AudioClip Clip, AudioSource Source, float At)> Delayed = new List<(AudioClip, AudioSource, float)>();

        /// <summary>Screen position of the mouse, bottom-left origin, like Input.mousePosition.</summary>
        public static Vector2 MousePosition { get; set; }
        /// <summary>Every GUI.Label with text since BeginGUI.</summary>
        public static List<DrawnText> Drawn { get; } = new List<DrawnText>();
        /// <summary>A clip's name and where it played.</summary>
        public static event Action<string, Vector3> SoundPlayed;

        /// <summary>What the player's hand holds from now on; seen from the next BeginFrame.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) Hand.Add(key); else Hand.Remove(key); }

        public static void BeginFrame(float dt)
        {
            Time.unscaledDeltaTime = Time.deltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.frameCount++;
            _was = _held;
            _held = new HashSet<KeyCode>(Hand);
        }

        public static void BeginGUI()
        {
            Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
        }

        public static void EndGUI() { Event.current = null; }

        /// <summary>Runs the destroys whose time has come, and the delayed sounds.</summary>
        public static void EndFrame()
        {
            foreach (var d in Delayed.ToArray())
                if (d.At <= Time.time) { Delayed.Remove(d); Raise(d.Clip, d.Source); }
            foreach (var d in Doomed.ToArray())
                if (d.At <= Time.time) { Doomed.Remove(d); if (!d.Obj.Destroyed) d.Obj.DestroyNow(); }
        }

        /// <summary>Makes the scene active (a new, empty one if it isn't loaded) and raises sceneLoaded.</summary>
        public static void LoadScene(string name) => SceneManager.Load(name);
        /// <summary>Destroys the scene's objects and raises sceneUnloaded.</summary>
        public static void UnloadScene(string name) => SceneManager.Unload(name);

        internal static bool Held(KeyCode key) => _held.Contains(key);
        internal static bool WasHeld(KeyCode key) => _was.Contains(key);

        internal static void QueueDestroy(Object obj, float at) { if (obj != null) Doomed.Add((obj, at)); }

        internal static void PlaySound(AudioClip clip, AudioSource source, float delay)
        {
            if (clip == null) return;
            if (delay <= 0f) Raise(clip, source);
            else Delayed.Add((clip, source, Time.time + delay));
        }

        private static void Raise(AudioClip clip, AudioSource source)
        {
            if (source == null) return;
            SoundPlayed?.Invoke(clip.name, source.transform.position);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>Moves with the frames too: the start's time is the only clock.</summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }
}
