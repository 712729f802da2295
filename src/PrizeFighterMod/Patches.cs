using System;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Responses;
using Il2CppScheduleOne.PlayerScripts.Health;

namespace PrizeFighterMod
{
    // ---------------------------------------------------------------- Harmony

    // Keeps the club's fighters from dying or reacting as if a crime had been done to them,
    // and looks after the player's save. A hook that doesn't take is a warning, not a crash.
    internal static partial class Patches
    {
        /// <summary>
        /// Totals for the summary at the end of Apply.
        /// </summary>
        private static int _ok, _failed;

        public static void Apply(Harmony h)
        {
            Prefix(h, typeof(PlayerHealth), "TakeDamage", nameof(PlayerDamage));

            // ---- the NPCs the fight is played on ----

            Prefix(h, typeof(NPCHealth), "TakeDamage", nameof(NpcDamage));
            Prefix(h, typeof(NPCHealth), "Die", nameof(NpcDie));
            Prefix(h, typeof(NPCHealth), "NotifyAttackedByPlayer", nameof(NpcQuiet));

            // Everything a civilian answers a crime with. A method a game update has removed
            // is skipped quietly.
            foreach (var m in new[] { "ImpactReceived", "NoticedPettyCrime", "NoticedVandalism",
                                      "SawPickpocketing", "NoticePlayerBrandishingWeapon",
                                      "NoticePlayerDischargingWeapon", "NoticedDrugDeal",
                                      "NoticedViolatingCurfew", "NoticedWantedPlayer",
                                      "NoticedSuspiciousPlayer", "AimedAtByPlayer" })
                foreach (var t in SafePatch.WithSubclasses(typeof(NPCResponses)))
                    Prefix(h, t, m, nameof(ResponseQuiet), optional: true);
            // ...and the civilian's own overrides, which a patch on the base class doesn't reach.
            foreach (var m in new[] { "RespondToFirstNonLethalAttack", "RespondToAnnoyingImpact",
                                      "RespondToLethalAttack", "RespondToRepeatedNonLethalAttack",
                                      "RespondToLethalOrRepeatedAttack", "RespondToAimedAt",
                                      "GunshotHeard", "ExplosionHeard",
                                      "PlayerFailedPickpocket", "ExecuteThreatResponse" })
                Prefix(h, typeof(NPCResponses_Civilian), m, nameof(CivilianQuiet), optional: true);

            // ---- the save ----
            try
            {
                // Found by exact signature. If it isn't there, it counts as a failed hook and the
                // player is warned.
                var player = AccessTools.Constructor(typeof(Il2CppScheduleOne.Persistence.Datas.PlayerData),
                    new[] { typeof(string), typeof(UnityEngine.Vector3), typeof(float), typeof(bool) });
                if (player == null)
                    throw new MissingMethodException("PlayerData(string, Vector3, float, bool)");
                // A postfix on the constructor, so the save data is already filled in when
                // FixSaved sees it.
                h.Patch(player, postfix: new HarmonyMethod(typeof(Patches), nameof(SavedPlayer)));
                _ok++;
            }
            catch (Exception e)
            {
                _failed++;
                FightCore.Log?.Warning("Prize Fighter: couldn't look after saves (" + e.Message +
                                       "). Leave the club before you save.");
            }

            // One summary line. The mod keeps running however many hooks failed.
            if (_failed > 0)
                FightCore.Log?.Warning($"Prize Fighter: {_failed} of {_ok + _failed} game hooks " +
                                       "didn't take (see above); the club still opens.");
        }

        // Resolved BY NAME, and ONLY for methods declared on the class itself. A method that
        // isn't there is a warning unless it's optional; a hook that fails is counted.
        private static void Prefix(Harmony h, Type type, string method, string patch, bool optional = false)
        {
            try
            {
                // With overloads, only the first one GetMethods returns is hooked.
                MethodInfo target = null;
                foreach (var m in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                  BindingFlags.Static | BindingFlags.Public |
                                                  BindingFlags.NonPublic))
                {
                    if (m.Name != method) continue;
                    target = m;
                    break;
                }

                // Abstract methods have no body to patch, so they count as not found. If
                // SafePatch.Ok refuses a method, it is skipped without being counted.
                if (target == null || target.IsAbstract)
                {
                    if (!optional)
                    { _failed++; FightCore.Log?.Warning($"Prize Fighter: {type.Name}.{method} wasn't found in this game version."); }
                }
                else if (SafePatch.Ok(target))
                {
                    h.Patch(target, new HarmonyMethod(typeof(Patches), patch));
                    _ok++;
                }
            }
            catch (Exception e)
            { _failed++; FightCore.Log?.Warning($"Prize Fighter: couldn't hook {type.Name}.{method} ({e.Message})."); }
        }

        // The NPC behind a component: its own reference if it has one, else the nearest NPC
        // up the hierarchy.
        private static NPC NpcOf(NPCHealth h)
        {
            if (h == null) return null;
            // The field read can throw through interop. In that case, search up the hierarchy
            // instead.
            try { var n = h._npc; if (n != null) return n; } catch { }
            try { return h.GetComponentInParent<NPC>(); } catch { return null; }
        }

        private static NPC NpcOf(NPCResponses r)
        {
            if (r == null) return null;
            try { var n = r._npc_k__BackingField; if (n != null) return n; } catch { }
            try { return r.GetComponentInParent<NPC>(); } catch { return null; }
        }

        // ----------------------------------------------------------------- Hits

        private static bool NpcDamage(NPCHealth __instance, ref float damage, ref bool isLethal)
        {
            try
            {
                var npc = NpcOf(__instance);
                // Returning true lets the game's method run. Only club fighters go to the bout,
                // and an error lets the game handle the hit.
                if (!Roster.IsOurs(npc)) return true;
                return Bout.OnClubDamage(npc, ref damage, ref isLethal);
            }
            catch { return true; }
        }

        private static bool NpcDie(NPCHealth __instance)
        {
            // Club fighters never run Die. Everyone else dies as usual.
            try { return !Roster.IsOurs(NpcOf(__instance)); } catch { return true; }
        }

        // Our fighters don't react to being hit by the player.
        private static bool NpcQuiet(NPCHealth __instance)
        {
            try { return !Roster.IsOurs(NpcOf(__instance)); } catch { return true; }
        }

        private static bool ResponseQuiet(NPCResponses __instance)
        {
            try { return !Roster.IsOurs(NpcOf(__instance)); } catch { return true; }
        }

        // The civilian's own overrides, patched one by one.
        private static bool CivilianQuiet(NPCResponses_Civilian __instance)
        {
            try { return !Roster.IsOurs(NpcOf(__instance)); } catch { return true; }
        }

        private static void SavedPlayer(Il2CppScheduleOne.Persistence.Datas.PlayerData __instance)
        {
            try { Entrance.FixSaved(__instance); } catch { }
        }
    }
}
