/*
 * Keeps ten fighter slots plus a referee and a promoter, and a table keyed by each body's native
 * game-object pointer. The table records where each body should stand, which way it faces, whether
 * it is pinned and whether it is shown. Place, Hold, Free and Hide write that table while
 * switching the NavMesh agent, the FortifyApi pin, the movement capsule and visibility. LateUpdate
 * reads it every frame: it hides any registered character with no entry yet, snaps pinned
 * conscious bodies back and re-hides hidden ones once a second. Reset empties the table, so every
 * character is parked again on the next LateUpdate.
 */
using System.Collections.Generic;
using FybCommon;
using Il2CppScheduleOne.Combat;
using UnityEngine;
using UnityEngine.AI;
using S1API.Entities;
using EldeLio.Compat;

namespace PrizeFighterMod
{
    /// <summary>
    /// The characters. Everything goes through here so the arena has one answer to where
    /// someone stands. Pinned bodies are put back every frame when something moves them.
    /// </summary>
    internal static class Roster
    {
        /// <summary>Fight slots. Index into this turns a slot back into a character.</summary>
        private static readonly NPC[] Fighters = new NPC[10];

        /// <summary>
        /// Set by RegisterStaff; All() yields these after the fighters, so Hide's parking place for
        /// them shifts with the number of registered fighters.
        /// </summary>
        public static NPC Ref;
        public static NPC Promoter;

        /// <summary>
        /// One entry of Spots: the wanted pose, Pinned meaning LateUpdate forces the body back
        /// there, and Shown meaning Hide has not parked it.
        /// </summary>
        private sealed class Spot
        {
            public NPC N;
            public Vector3 Pos;
            public float Yaw;
            public bool Pinned, Shown;
        }
        /// <summary>
        /// Keyed by the game object's native pointer, so repeated Place or Hold calls for the same
        /// body overwrite one entry.
        /// </summary>
        private static readonly Dictionary<System.IntPtr, Spot> Spots = new Dictionary<System.IntPtr, Spot>();
        /// <summary>
        /// Unscaled time at which LateUpdate next runs its re-hide sweep.
        /// </summary>
        private static float _nextCheck;

        // Where hidden characters are parked.
        private static readonly Vector3 Park = new Vector3(-145.2f, -3.85f, 70f);

        /// <summary>
        /// Fixed ringside spots, six to a row, so each character always gets the same one.
        /// </summary>
        public static Vector3 SpawnSpot(int i) =>
            new Vector3(-147.5f + (i % 6) * 0.9f, -3.85f, 89.6f + (i / 6) * 0.9f);

        /// <summary>
        /// Out-of-range slots are ignored without error, and registering a slot again replaces its
        /// earlier occupant.
        /// </summary>
        public static void Register(NPC n, int slot) { if (slot >= 0 && slot < Fighters.Length) Fighters[slot] = n; }
        public static void RegisterStaff(NPC n, bool referee) { if (referee) Ref = n; else Promoter = n; }

        public static NPC Fighter(int index) => index >= 0 && index < Fighters.Length ? Fighters[index] : null;

        public static System.Collections.Generic.IEnumerable<NPC> All()
        {
            foreach (var n in Fighters) if (n != null) yield return n;
            if (Ref != null) yield return Ref;
            if (Promoter != null) yield return Promoter;
        }

        /// <summary>
        /// Any exception while reaching the game object also counts as not alive.
        /// </summary>
        public static bool Alive(NPC n) { try { return n != null && n.gameObject != null; } catch { return false; } }

        public static Il2CppScheduleOne.NPCs.NPC Native(NPC n)
        {
            try { return Alive(n) ? n.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null; } catch { return null; }
        }

        /// <summary>Whether this native NPC is one of ours, fighter or staff.</summary>
        public static bool IsOurs(Il2CppScheduleOne.NPCs.NPC nat)
        {
            if (nat == null) return false;
            try { string id = nat.ID; return id != null && (id.StartsWith("pf_fighter_", System.StringComparison.Ordinal) || id == "pf_ref_lou" || id == "pf_promoter_sal"); }
            catch { return false; }
        }

        /// <summary>Whether this native NPC is one of our fight slots.</summary>
        public static bool IsFighter(Il2CppScheduleOne.NPCs.NPC nat)
        {
            try { string id = nat?.ID; return id != null && id.StartsWith("pf_fighter_", System.StringComparison.Ordinal); }
            catch { return false; }
        }

        /// <summary>Whether this native NPC is the referee or the promoter.</summary>
        public static bool IsStaff(Il2CppScheduleOne.NPCs.NPC nat)
        {
            try { string id = nat?.ID; return id == "pf_ref_lou" || id == "pf_promoter_sal"; }
            catch { return false; }
        }

        /// <summary>Stand somewhere and stay. Pinning beats the wandering NavMesh agent.</summary>
        public static void Place(NPC n, Vector3 pos, float yaw, bool pinned)
        {
            var nat = Native(n);
            if (nat == null) return;
            // A knocked-out body is revived first so it can be stood up at the new spot.
            try { if (!n.IsConscious) n.Revive(); } catch { }
            try { n.Schedule.Disable(); } catch { }
            // The body is pinned and its agent is off while the transform is set, so the agent
            // cannot pull it back. For an unpinned place, the agent is then re-enabled and warped
            // to the same point before the pin is released.
            FortifyApi.Pin(n.gameObject, true);
            var agent = Agent(nat);
            try { if (agent != null) agent.enabled = false; } catch { }
            try { n.gameObject.transform.SetPositionAndRotation(pos, Quaternion.Euler(0, yaw, 0)); } catch { }
            if (!pinned)
            {
                try { if (agent != null) { agent.enabled = true; agent.Warp(pos); } } catch { }
                FortifyApi.Pin(n.gameObject, false);
            }
            // Re-enables the movement capsule that Hide switches off, then keeps the body drawn
            // and visible.
            try { var mv = nat.Movement; var cap = mv == null ? null : WS_Compat.Cap(mv); if (cap != null) cap.enabled = true; } catch { }
            try { FortifyApi.KeepDrawn(nat); nat.SetVisible(true, false); } catch { }
            // Always replaces the entry with Shown set to true, which is how a hidden character
            // comes back.
            Spots[n.gameObject.Pointer] = new Spot { N = n, Pos = pos, Yaw = yaw, Pinned = pinned, Shown = true };
        }

        public static void Free(NPC n)
        {
            var nat = Native(n);
            if (nat == null) return;
            // Only clears Pinned and keeps the stored pose; a body with no entry is freed without
            // one being created.
            if (Spots.TryGetValue(n.gameObject.Pointer, out var s)) s.Pinned = false;
            var agent = Agent(nat);
            // The agent is warped to wherever the body is now, not to the stored spot.
            try { if (agent != null && !agent.enabled) { agent.enabled = true; agent.Warp(n.gameObject.transform.position); } } catch { }
            FortifyApi.Pin(n.gameObject, false);
        }

        /// <summary>Keep them where they are, or at the given spot, pinned.</summary>
        public static void Hold(NPC n, Vector3? at = null, float? yaw = null)
        {
            var nat = Native(n);
            if (nat == null) return;
            var t = n.gameObject.transform;
            var pos = at ?? t.position;
            var a = yaw ?? t.eulerAngles.y;
            var ag = Agent(nat);
            try { if (ag != null) ag.enabled = false; } catch { }
            FortifyApi.Pin(n.gameObject, true);
            try { t.SetPositionAndRotation(pos, Quaternion.Euler(0, a, 0)); } catch { }
            // An existing entry is updated in place and keeps its Shown flag, so holding a hidden
            // body keeps it hidden; a new entry counts as shown.
            if (Spots.TryGetValue(n.gameObject.Pointer, out var s)) { s.Pinned = true; s.Pos = pos; s.Yaw = a; }
            else Spots[n.gameObject.Pointer] = new Spot { N = n, Pos = pos, Yaw = a, Pinned = true, Shown = true };
        }

        /// <summary>Put someone out of sight and take him out of the fight.</summary>
        public static void Hide(NPC n)
        {
            var nat = Native(n);
            if (nat == null) return;
            try { var cb = nat.Behaviour?.CombatBehaviour; if (cb != null && (cb.Active || cb.Enabled)) cb.Disable(); } catch { }
            try { if (!n.IsConscious) n.Revive(); } catch { }
            try { n.Schedule.Disable(); } catch { }
            FortifyApi.Pin(n.gameObject, true);
            var agent = Agent(nat);
            try { if (agent != null) agent.enabled = false; } catch { }
            // The parking place is the character's index in All(), laid out four to a row 0.8
            // apart, so index 5 goes to Park + (0.8, 0, 0.8). A character not in All() gets the
            // index after the last one.
            int slot = 0;
            foreach (var other in All()) { if (other == n) break; slot++; }
            var pos = Park + new Vector3((slot % 4) * 0.8f, 0f, (slot / 4) * 0.8f);
            try { n.gameObject.transform.SetPositionAndRotation(pos, Quaternion.identity); } catch { }
            try { var mv = nat.Movement; var cap = mv == null ? null : WS_Compat.Cap(mv); if (cap != null) cap.enabled = false; } catch { }
            try { nat.SetVisible(false, false); } catch { }
            Spots[n.gameObject.Pointer] = new Spot { N = n, Pos = pos, Yaw = 0f, Pinned = true, Shown = false };
            Gloves.Remove(n.gameObject);
        }

        public static void HideAll() { foreach (var n in All()) Hide(n); }

        public static bool Shown(NPC n) => Alive(n) && Spots.TryGetValue(n.gameObject.Pointer, out var s) && s.Shown;

        private static NavMeshAgent Agent(Il2CppScheduleOne.NPCs.NPC nat)
        {
            try { return nat?.Movement?._agent; } catch { return null; }
        }

        /// <summary>Last, so nothing sets the pose after us. Pinned bodies are put back if
        /// something moved them.</summary>
        public static void LateUpdate()
        {
            // This runs before the pose loop so a new character is parked on its first frame; Hide
            // adds to Spots here, before Spots is iterated.
            foreach (var n in All()) if (Alive(n) && !Spots.ContainsKey(n.gameObject.Pointer)) Hide(n); // a new character arrived, he is not anywhere
            bool sweepDue = Time.unscaledTime >= _nextCheck;
            // The sweep runs at most once per second of unscaled time, so it keeps running while
            // the game is paused or slowed.
            if (sweepDue) _nextCheck = Time.unscaledTime + 1f;
            foreach (var s in Spots.Values)
            {
                if (!Alive(s.N)) continue;
                var t = s.N.gameObject.transform;
                if (s.Pinned)
                {
                    var agent = Agent(Native(s.N));
                    // The agent is switched off every frame while the body is pinned, in case
                    // something else turned it back on.
                    try { if (agent != null && agent.enabled) agent.enabled = false; } catch { }
                    // Not while down: a body that is out stays where it fell.
                    bool down = false;
                    try { down = !s.N.IsConscious; } catch { }
                    // Unconscious pinned bodies stay where they fell and are snapped back to the
                    // stored pose once they are conscious again.
                    if (!down) try { t.SetPositionAndRotation(s.Pos, Quaternion.Euler(0, s.Yaw, 0)); } catch { }
                }
                if (!s.Shown && sweepDue)
                {
                    var nat = Native(s.N);
                    // If something makes a parked body visible or re-enables its capsule, this
                    // sweep undoes it.
                    try { if (nat != null && nat.isVisible) nat.SetVisible(false, false); } catch { }
                    try { var mv = nat == null ? null : nat.Movement; var cap = mv == null ? null : WS_Compat.Cap(mv); if (cap != null && cap.enabled) cap.enabled = false; } catch { }
                }
            }
        }

        public static void Reset() => Spots.Clear();

        public static string Describe()
        {
            int fighters = 0;
            foreach (var n in Fighters) if (n != null) fighters++;
            return $"{fighters} fighters, referee {(Ref != null ? "here" : "missing")}, promoter {(Promoter != null ? "here" : "missing")}";
        }
    }
}
