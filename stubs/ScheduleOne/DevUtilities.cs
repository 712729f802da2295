// Stand-in for the game's DevUtilities: the singletons that its managers (Singleton) and the
// local player's parts (PlayerSingleton) are reached through. The world (StubWorld) sets them
// as it makes each one.
namespace Il2CppScheduleOne.DevUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; internal set; }
        public static bool InstanceExists => Instance != null;
    }

    public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        public static T Instance { get; internal set; }
        public static bool InstanceExists => Instance != null;
    }
}
