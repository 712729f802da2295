using UnityEngine;

namespace EldeLio.Compat
{
    /// <summary>
    /// Reaching parts of the game's NPCs that moved between game versions.
    /// </summary>
    internal static class WS_Compat
    {
        /// <summary>
        /// The NPC's capsule collider: on the movement's own object, else on the NPC above it. Null
        /// when it has none or it can't be read.
        /// </summary>
        public static CapsuleCollider Cap(Il2CppScheduleOne.NPCs.NPCMovement mv)
        {
            if (mv == null) return null;
            try { var own = mv.GetComponent<CapsuleCollider>(); return own != null ? own : mv.GetComponentInParent<CapsuleCollider>(); }
            catch { return null; }
        }
    }
}
