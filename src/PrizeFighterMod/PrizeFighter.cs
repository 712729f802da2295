/*
 * Wires the mod into MelonLoader, creates its settings and drives the club's subsystems each
 * frame. OnInitializeMelon registers with ZenroLix.Host, builds the preference entries, registers
 * the belt, hooks saving and applies the Harmony patches. Loaded and Unloaded, handed to
 * ZenroLix.Host.Init, reset the static subsystems; placing the club's door is put off until a
 * local player exists. OnUpdate, OnLateUpdate and OnGUI then call the subsystems in a fixed order.
 * FighterDef holds one fighter's record, stats and looks, and derives the names and style text
 * shown for them.
 */
using System;
using UnityEngine;
using MelonLoader;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

[assembly: MelonInfo(typeof(PrizeFighterMod.FightCore), "Prize Fighter", "1.0.0", "EldeLio")]

// Prize Fighter: a boxing career at the Iron Bell Boxing Club in the Westville community
// center. Sign up with Sal and fight your way to the belt.

namespace PrizeFighterMod
{
    public sealed class FightCore : MelonMod
    {
        internal static MelonLoader.MelonLogger.Instance Log;
        internal const string BeltId = "pf_belt";

        internal static MelonPreferences_Entry<int> Rounds;
        internal static MelonPreferences_Entry<int> TitleRounds;
        internal static MelonPreferences_Entry<float> RoundSeconds;
        internal static MelonPreferences_Entry<float> Difficulty;
        internal static MelonPreferences_Entry<float> PrizeMultiplier;
        internal static MelonPreferences_Entry<bool> ShowOnMap;

        /// <summary>
        /// Set by Loaded and cleared by OnUpdate, so Entrance.Place runs once per load, on the
        /// first frame that has a local player.
        /// </summary>
        private static bool _placePending;

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            // Host.Ok is set here only after every earlier step succeeds; while it is false,
            // OnLateUpdate and OnGUI do nothing.
            try
            {
                ZenroLix.Host.Init(this, "PrizeFighter", "Prize Fighter Boxing", "pf_",
                    null, Loaded, Unloaded);
                ZenroLix.Kit.DevGiveKey = KeyCode.None;

                // Reuses the category if it already exists, so entries land in the same saved
                // section.
                var cfg = MelonPreferences.GetCategory("PrizeFighter")
                          ?? MelonPreferences.CreateCategory("PrizeFighter", "Prize Fighter");
                // The first argument of each CreateEntry is the stored key; note that
                // PrizeMultiplier is stored under "PrizeMoney".
                Rounds = cfg.CreateEntry("Rounds", 3, "Rounds per fight",
                    "How many rounds a normal fight lasts (1 to 12).");
                TitleRounds = cfg.CreateEntry("TitleRounds", 5, "Rounds per title fight",
                    "How many rounds a title fight or title defence lasts (1 to 12).");
                RoundSeconds = cfg.CreateEntry("RoundSeconds", 90f, "Round length (seconds)",
                    "How long each round lasts, in real seconds (20 to 300).");
                Difficulty = cfg.CreateEntry("Difficulty", 1.0f, "Opponent toughness",
                    "How much punishment the fighters can take. 1 = normal, 0.5 = half, 2 = twice as tough.");
                PrizeMultiplier = cfg.CreateEntry("PrizeMoney", 1.0f, "Prize money",
                    "Multiplies every purse. 1 = normal, 2 = double, 0 = fight for the glory.");
                ShowOnMap = cfg.CreateEntry("ShowOnMap", true, "Show the club on the map",
                    "Puts the Iron Bell Boxing Club on your phone's map.");

                Belt.Register();
                FybCommon.FortifyApi.SetNotifyIcon(BeltId);
                // The career is written whenever FortifyApi raises BeforeSave.
                FybCommon.FortifyApi.BeforeSave += Career.Save;
                // Patches.Apply logs and counts hooks that fail rather than throwing, so startup
                // normally continues past it.
                Patches.Apply(HarmonyInstance);
                ZenroLix.Host.Ok = true;
                Log.Msg("Prize Fighter - Boxing Career loaded: the Iron Bell Boxing Club is " +
                        "at the Westville community center. Sign up with Sal and fight your " +
                        "way to the belt.");
            }
            catch (Exception e)
            {
                LoggerInstance.Error("Prize Fighter couldn't start: " + e.Message +
                                     ". It needs MelonLoader 0.7 and S1API (Bars fork) " +
                                     "3.2.3 or newer.");
            }
        }

        /// <summary>
        /// The career is loaded before the runtime state is reset; the door is only flagged here
        /// and placed later from OnUpdate.
        /// </summary>
        private static void Loaded()
        {
            Career.Load();
            Bout.Reset();
            Roster.Reset();
            Gloves.Reset();
            Club.Reset();
            _placePending = true;
            Log.Msg("Prize Fighter: the club's people - " + Roster.Describe() + ".");
        }

        /// <summary>
        /// Each teardown has its own try, so one that throws doesn't stop the others; the guest
        /// autosave runs before Career.Reset clears the career it saves.
        /// </summary>
        private static void Unloaded()
        {
            try { Bout.Reset(); } catch { }
            try { Arena.Teardown(); } catch { }
            try { Entrance.Unload(); } catch { }
            try { Club.Reset(); } catch { }
            try { Roster.Reset(); } catch { }
            try { Gloves.Reset(); } catch { }
            _placePending = false;

            Career.GuestAutosave(true);
            Career.Reset();
        }

        /// <summary>
        /// Starts far in the past so the first error is logged at once: at unscaledTime 5, 5 -
        /// (-100) = 105 &gt; 30.
        /// </summary>
        private static float _warnedAt = -100f;

        public override void OnUpdate()
        {
            if (!ZenroLix.Host.Update()) return;
            try
            {
                // Nothing below runs until the local player exists.
                if (Il2CppScheduleOne.PlayerScripts.Player.Local == null) return;
                if (_placePending)
                {
                    // Cleared before Place, so a Place that throws is not retried every frame.
                    _placePending = false;
                    Entrance.Place();
                }
                Entrance.Update();
                Entrance.Watch();

                Career.GuestAutosave(false);
                Club.MenuKeys();
                Club.Update();
                Bout.Update();
                Arena.Update();

                if (FybCommon.FortifyApi.DevKeys) DevKeys();
            }
            catch (Exception e)
            {
                // At most one warning per 30 unscaled seconds; errors in between are dropped.
                if (Time.unscaledTime - _warnedAt > 30f)
                {
                    _warnedAt = Time.unscaledTime;
                    LoggerInstance.Warning($"Prize Fighter: {e}");
                }
            }
        }

        public override void OnLateUpdate()
        {
            // Also skipped while Host.Ok is false or the game isn't in play, unlike OnUpdate,
            // which gates on Host.Update().
            if (!ZenroLix.Host.Ok || !FybCommon.FortifyApi.InGame) return;
            try { Roster.LateUpdate(); } catch { }
            try { Bout.LateUpdate(); } catch { }
            // Runs after Roster and Bout, so the body gloves copy the body renderer's visibility
            // and shadow mode from this frame.
            try { Gloves.SyncPlayerBody(); } catch { }
        }

        public override void OnGUI()
        {
            if (!ZenroLix.Host.Ok || !FybCommon.FortifyApi.InGame) return;
            try
            {
                ZenroLix.Host.DrawHint();
                Bout.Draw();
                Club.Draw();
                // Hints are shown only while neither the club menu nor a bout is up.
                if (!Club.MenuOpen && !Bout.Active)
                {
                    FybCommon.FortifyApi.Hint(Entrance.Hint);
                    FybCommon.FortifyApi.Hint(Club.Hint);
                }
                // In IMGUI later draws sit on top, so the fade covers the hints and menus drawn
                // above.
                Entrance.DrawFade();
            }
            catch { }
        }

        // Left alt + slash: outside, go to the club's door. Inside: knock your opponent down,
        // or start the next fight. With shift: knock yourself down, or test a save and load.
        private static void DevKeys()
        {
            // If reading IsTyping throws, the keys are still handled.
            try { if (Il2CppScheduleOne.GameInput.IsTyping) return; } catch { }
            if (!FybCommon.FortifyApi.KeyHeld(KeyCode.LeftAlt) || !FybCommon.FortifyApi.KeyDown(KeyCode.Slash)) return;
            bool shift = FybCommon.FortifyApi.KeyHeld(KeyCode.LeftShift) ||
                         FybCommon.FortifyApi.KeyHeld(KeyCode.RightShift);
            // No dev action while Entrance.Busy is set.
            if (Entrance.Busy) return;

            if (!shift)
            {
                if (!Entrance.Inside)
                {
                    Entrance.DevGoToDoor();
                    Log.Msg("Prize Fighter dev: at the club's door.");
                    return;
                }
                if (Bout.Live)
                {
                    Bout.DevKnockHimDown();
                    return;
                }
                if (!Bout.Active)
                {
                    // Signing up here costs nothing and starts at Unranked, and is saved before
                    // the fight starts.
                    if (!Career.SignedUp) { Career.SignedUp = true; Career.Rank = Career.Unranked; Career.Save();
                                            Log.Msg("Prize Fighter dev: signed up (free)."); }
                    Club.CloseMenu();
                    Bout.Start(Career.NextOpponent());
                    return;
                }
            }
            else
            {
                // With shift: a live bout knocks you down; with no bout active, the save-and-load
                // test runs.
                if (Bout.Live) { Bout.DevKnockYouDown(); return; }
                if (!Bout.Active) Entrance.DevSaveLoadTest();
            }
        }
    }

    /// <summary>
    /// One fighter of the club: identity, record, fight stats and looks.
    /// </summary>
    internal sealed class FighterDef
    {
        public int Index;
        public string Key;
        public string First, Last, Nick;
        public string From;
        public Style Style;
        /// <summary>
        /// Built from Key, so each Key gives one NPC id, e.g. Key "x" gives "pf_fighter_x".
        /// </summary>
        public string NpcId => "pf_fighter_" + Key;

        public int Wins, Losses, Kos;

        public float Punches, Hit, Cooldown, Move, Block, Chin;

        /// <summary>
        /// A nickname starting "Big " stands in for the first name: First "A", Nick "Big B", Last
        /// "C" gives Big B C; otherwise First "A", Nick "D", Last "C" gives A "D" C.
        /// </summary>
        public string Name => Nick.StartsWith("Big ", StringComparison.Ordinal)
            ? $"{Nick} {Last}" : $"{First} \"{Nick}\" {Last}";

        // The short form of the name.
        public string Short => Nick.StartsWith("Big ", StringComparison.Ordinal)
            ? $"{Nick} {Last}" : $"\"{Nick}\" {Last}";

        /// <summary>
        /// Any Style value not listed falls to the default arm and reads "Champion"; Tip does the
        /// same.
        /// </summary>
        public string StyleName => Style switch
        {
            Style.Journeyman => "Journeyman",
            Style.Jabber     => "Jabber",
            Style.Brawler    => "Brawler",
            Style.Speedster  => "Speedster",
            Style.Puncher    => "Knockout artist",
            Style.Wall       => "Iron defence",
            Style.Counter    => "Counter-puncher",
            Style.Pressure   => "Pressure fighter",
            Style.Combo      => "Combination puncher",
            _                => "Champion",
        };

        public string Tip => Style switch
        {
            Style.Journeyman => "Slow and wide open. Good first fight.",
            Style.Jabber     => "Pecks at you with quick jabs. Close the distance.",
            Style.Brawler    => "Big, slow and hits hard. Stay off the ropes and make him miss.",
            Style.Speedster  => "Fast hands, fast feet, light punches. Be patient.",
            Style.Puncher    => "Every punch can hurt you. Keep your guard up.",
            Style.Wall       => "Blocks a lot and takes a beating. Keep the pressure on.",
            Style.Counter    => "Waits for you to miss, then makes you pay.",
            Style.Pressure   => "Never stops coming forward. Don't let him trap you.",
            Style.Combo      => "Throws in bunches. Block, then answer.",
            _                => "Does everything well. You'll need everything you've got.",
        };

        /// <summary>
        /// Height and Weight default to 1 and 0.6 when a fighter doesn't set them.
        /// </summary>
        public float Height = 1f, Weight = 0.6f;
        public Color32 Skin;
        public string Hair;
        public Color HairColor;
        /// <summary>
        /// Shoes default to near-black; Trunks and Gloves default to a Color of all zeros.
        /// </summary>
        public Color Trunks, Gloves, Shoes = new Color(0.08f, 0.08f, 0.09f);
        public string ChestLayer;

        public string FacialHair;
        public string Line;
    }
}
