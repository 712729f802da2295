using Il2CppScheduleOne.PlayerScripts.Health;

namespace PrizeFighterMod
{
    internal static partial class Patches
    {
        // The local player's hits go to the bout, which decides whether the game applies them.
        // Anyone else's health, and an error, are left to the game.
        private static bool PlayerDamage(PlayerHealth __instance, ref float damage)
        {
            try
            {
                var me = Il2CppScheduleOne.PlayerScripts.Player.Local;
                if (me == null || __instance != me.Health) return true;
                return Bout.OnPlayerDamage(ref damage);
            }
            catch { return true; }
        }
    }
}
