// Stands in for the mod loader (MelonLoader): the mod's base class, the attribute that names it,
// and the loader's folders. The start (stubs/Game) creates the mod and calls it each frame.
namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; set; }
        public HarmonyLib.Harmony HarmonyInstance { get; set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
    }

    // Names the class the loader creates: [assembly: MelonInfo(typeof(X), name, version, author)].
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        // A UserData folder beside the start's binary unless the start sets another.
        public static string UserDataDirectory { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "UserData");
    }
}
