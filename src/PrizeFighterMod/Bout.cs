/*
 * Runs one boxing bout as a phase machine driven every frame from Update, LateUpdate and Draw.
 * Start checks CantStart; Begin then sets up the opponent, the ring and the player, tunes his
 * combat values and queues the announcement lines. The Intro phase plays those lines, then rounds
 * alternate with rests until the clock, a ten-count, a disqualification or the judges' cards move
 * the bout to Over, and Wrap restores everything and returns to None. All state is static and
 * shared between these steps. OnPlayerDamage and OnClubDamage gate hits by phase, and the
 * SelfDamage flag lets the bout's own health changes through. Banner and Ticker only store text
 * and expiry times, which Draw reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PrizeFighterMod;

/// <summary>
/// Fight night at the Iron Bell. He swings the game's own fists at you; his health is scaled up
/// so the rounds last. Rounds, ticker and corner advice, knockdowns with a ten-count, judges'
/// scorecards and a bell for the end.
/// </summary>
internal static class Bout
{
    /// <summary>Base for his health (times the fighter's punches value and the difficulty).</summary>
    public const float BasePunch = 40f;
    /// <summary>
    /// Length of the break between rounds; Draw also uses it to decide how long the control tip
    /// shows in round one.
    /// </summary>
    const float RestSeconds = 12f;

    /// <summary>
    /// The fighter definition for the current or most recent bout; Begin sets it, and Tune, the
    /// corner advice, the knockdown odds and the payouts read it.
    /// </summary>
    public static FighterDef Opp;

    /// <summary>
    /// None means no fight, and Active is true in every other phase. Live is true only in Round,
    /// the one phase where the two damage hooks let punches land.
    /// </summary>
    enum Phase { None, Intro, Round, Rest, OppDown, YouDown, Over }
    static Phase _phase = Phase.None;

    /// <summary>
    /// The opponent as an API entity, its native NPC and that NPC's combat behaviour. Begin looks
    /// up the last two from the first, and either may be null, so their uses are wrapped or
    /// null-checked.
    /// </summary>
    static S1API.Entities.NPC _opp;
    static Il2CppScheduleOne.NPCs.NPC _nat;
    static Il2CppScheduleOne.Combat.CombatBehaviour _cb;
    /// <summary>
    /// The previous bout's opponent, kept so Begin can hide him when a different fighter takes the
    /// blue corner.
    /// </summary>
    static S1API.Entities.NPC _lastOpp;
    static bool _title;
    static int _round, _rounds;
    /// <summary>
    /// _clock counts the round down. _timer is reused by each phase for its own countdown: intro
    /// gaps, rest, count ticks and the pause after the result.
    /// </summary>
    static float _clock, _timer;
    /// <summary>
    /// _maxHp is his scaled maximum and _lastHp his health at the last TrackDamage, so drops can be
    /// measured. _startHealth is the player's health before the bout, which Wrap restores.
    /// </summary>
    static float _maxHp, _lastHp, _startHealth;
    /// <summary>
    /// Indexed by round number with slot 0 unused. Dealt holds his lost health as a fraction of
    /// _maxHp, Taken the player's damage divided by 100, and the two down lists count knockdowns
    /// per round; Decision reads all four.
    /// </summary>
    static readonly List<float> Dealt = new(), Taken = new();
    static readonly List<int> DownsOpp = new(), DownsYou = new();
    /// <summary>
    /// Knockdown totals for the whole bout, plus the current ten-count. A third knockdown on either
    /// side ends the fight.
    /// </summary>
    static int _oppDowns, _youDowns, _count;
    /// <summary>
    /// _oppGetsUp is decided once at each of his knockdowns, and _getUpAt is the count he rises on.
    /// _rising covers the pause after he stands, before the round resumes.
    /// </summary>
    static bool _oppGetsUp, _rising;
    static int _getUpAt;
    /// <summary>
    /// Get-up meter for the player's knockdown, from 0 to 1. Space presses fill it and it drains
    /// over time.
    /// </summary>
    static float _meter;
    static bool _blocking;
    /// <summary>
    /// Times in Time.time seconds: when the next re-attack check and the next referee move are due,
    /// when a retreat ends, and his weapon's last use time seen so far. _outOfRing holds the
    /// seconds spent outside the ropes.
    /// </summary>
    static float _nextOrder, _nextRef, _retreatUntil, _lastSwing, _outOfRing;
    static int _introStep;
    /// <summary>
    /// Announcement lines queued by Begin and shown one per banner by UpdateIntro.
    /// </summary>
    static readonly List<string> Intro = new();
    static string _banner, _sub, _ticker;
    static float _bannerUntil, _tickerUntil;
    static Color _bannerColor = Color.white;
    /// <summary>
    /// Set when YouDown overrides the camera, so CameraUp only undoes an override that was actually
    /// made.
    /// </summary>
    static bool _camDown;
    /// <summary>
    /// Time until which LateUpdate keeps the referee's arm raised. Each count tick extends it by
    /// 0.6 s and End extends it by 4 s.
    /// </summary>
    static float _refPoseUntil;
    /// <summary>
    /// Never cleared, including by Reset, so only the first Tune logs the game's fist defaults.
    /// </summary>
    static bool _loggedDefaults;
    /// <summary>
    /// Raised around the bout's own health changes to the opponent (restore, heal, revive, the
    /// level set after a get-up, the dev knockdown) so OnClubDamage lets them through unchanged.
    /// Each setter clears it again in a finally block.
    /// </summary>
    internal static bool SelfDamage;
    /// <summary>
    /// The referee's right upper-arm bone and the native pointer of the object it was found on. A
    /// different pointer means the referee object is new, so the bone is searched for again.
    /// </summary>
    static Transform _refArm;
    static nint _refArmOwner;

    /// <summary>
    /// Active is true from the end of Begin until Wrap; Live is true only while punches count.
    /// </summary>
    public static bool Active => _phase != Phase.None;
    public static bool Live => _phase == Phase.Round;

    // ---- starting -------------------------------------------------------------------------

    public static string CantStart()
    {
        // The checks run in this order and the first failure's text is returned for Start to show;
        // null means the fight may begin.
        if (Active) return "A fight is already on.";
        if (!Entrance.Inside || !Arena.Built) return "You need to be in the Iron Bell.";
        if (FybCommon.FortifyApi.IsGuest) return "Only the host can fight in co-op.";
        // Checks the opponent the career ladder names next. If his roster object is gone, the
        // fight can't start.
        var f = Career.NextOpponent();
        if (!Roster.Alive(Roster.Fighter(f.Index))) return f.Short + " hasn't turned up (the fighters didn't load). Try again after reloading the save.";
        var p = Il2CppScheduleOne.PlayerScripts.Player.Local;
        if (p == null) return "You're not ready.";
        // If reading the player's health throws, the error is swallowed and the player is treated
        // as fit.
        try { if (p.Health == null || !p.Health.IsAlive) return "You're in no state to fight."; } catch { }
        return null;
    }

    public static void Start(FighterDef f)
    {
        // The checks are repeated here, so a second request while a bout is on is refused.
        string why = CantStart();
        if (why != null) { Club.Say(why, 4f); return; }
        // Setup errors are logged and passed to Abort. Abort returns at once while the phase is
        // still None, and Begin only leaves None near its end.
        try { Begin(f); }
        catch (Exception e)
        {
            FightCore.Log?.Error($"Prize Fighter: the fight couldn't start ({e.Message}).");
            Abort("The fight was called off.");
        }
    }

    static void Begin(FighterDef f)
    {
        Opp = f;
        _opp = Roster.Fighter(f.Index);
        _nat = Roster.Native(_opp);
        // This is null when the native NPC or its behaviour is missing; Tune then stops before its
        // fist tuning.
        _cb = _nat != null && _nat.Behaviour != null ? _nat.Behaviour.CombatBehaviour : null;
        // whoever was in the other corner returns to his post
        if (_lastOpp != null && _lastOpp != _opp) Roster.Hide(_lastOpp);
        _lastOpp = _opp;

        // A title fight is either a defence by the reigning champion or the career's scheduled
        // title shot, and it uses the separate title round count.
        _title = Career.Champion || Career.NextIsTitleFight;
        // The round count is held to 1..12; for example, a configured 15 becomes 12.
        _rounds = Mathf.Clamp(_title ? FightCore.TitleRounds.Value : FightCore.Rounds.Value, 1, 12);
        _round = 0;
        _oppDowns = _youDowns = 0;
        Dealt.Clear(); Taken.Clear(); DownsOpp.Clear(); DownsYou.Clear();
        // Each list gets one slot more than the number of rounds, so it can be indexed by round
        // number from 1. With 3 rounds, each list has 4 entries.
        for (int i = 0; i <= _rounds; i++) { Dealt.Add(0); Taken.Add(0); DownsOpp.Add(0); DownsYou.Add(0); }

        var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
        try
        {
            // The player's health is saved for Wrap and then topped up to the maximum. If reading
            // it fails, 100 is assumed.
            _startHealth = player.Health.CurrentHealth;
            player.Health.SetHealth(Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth.MaxHealth);
        }
        catch { _startHealth = 100f; }
        try { Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance?.SetStamina(Il2CppScheduleOne.PlayerScripts.PlayerMovement.StaminaReserveMax, false); } catch { }

        // Forced, so punching is switched on even if it already reads as enabled.
        Fists(true);
        // The player goes to the red corner facing the blue one, and he goes to the blue corner
        // facing the red.
        Entrance.Teleport(Arena.RedCorner, Arena.BlueCorner - Arena.RedCorner);
        Roster.Place(_opp, Arena.BlueCorner, Yaw(Arena.BlueCorner, Arena.RedCorner), true);
        Gloves.Put(_opp.gameObject, f.Gloves, -1);
        if (Roster.Ref != null) Roster.Place(Roster.Ref, Arena.W(-0.9f, 1.06f, 0.9f), 135f, true);
        Gloves.PutOnPlayer(new Color(0.72f, 0.06f, 0.05f));
        // Tune must run before the log line at the end of Begin, which prints the _maxHp that Tune
        // sets.
        Tune();

        Arena.SetRopesClosed(true);
        Arena.SetMood(0.4f);
        Arena.Cheer(0.75f);
        Sound.Cheer(Arena.RingCenter, 0.6f);

        // the announcement
        Intro.Clear();
        // Line order matters: UpdateIntro treats indexes 1 and 2 as the corner introductions
        // (cheers and a longer pause) and index 4 as the referee's line (warm colour).
        Intro.Add(_title ? "Ladies and gentlemen... this bout is for the Iron Bell championship of Hyland Point!"
                         : "Ladies and gentlemen, welcome to fight night at the Iron Bell!");
        // His billed record adds the career's counts against the player to his base record. For
        // example, base 10 wins and 2 losses, plus one from each career count, is billed as 11 and
        // 3.
        int hisWins = f.Wins + Career.LostTo[f.Index];
        int hisLosses = f.Losses + Career.Beaten[f.Index];
        // Ranking slot 0 is billed as the reigning champion. When the player holds the belt, every
        // opponent is billed as the challenger instead.
        string blueRecord = Career.Champion ? "the challenger" : Career.SlotOf(f) == 0 ? "the reigning, defending champion of the world" : $"ranked {Career.RankLabel(Career.SlotOf(f))}";
        Intro.Add($"In the blue corner, {blueRecord}, from {f.From}: {hisWins} wins, {hisLosses} losses, {f.Kos} by knockout... {f.Name.ToUpperInvariant()}!");
        string you = PlayerName();
        // A rank at or past Unranked gives the debut introduction.
        string redRecord = Career.Champion ? "the champion" : Career.Rank >= Career.Unranked ? "making his debut, the unranked newcomer" : $"ranked {Career.RankName}, with a record of {Career.Record}";
        Intro.Add($"And in the red corner, {redRecord}... {you.ToUpperInvariant()}!");
        Intro.Add(Opp.Short + ": \"" + f.Line + "\"");
        Intro.Add("Lou Parker: \"Clean fight. Protect yourselves at all times. Touch gloves... and BOX!\"");
        _introStep = 0;
        // A short pause before the first announcement line.
        _timer = 0.6f;
        _phase = Phase.Intro;
        _banner = null;

        FightCore.Log?.Msg($"Prize Fighter: fight on - you ({Career.RankName}, {Career.Record}) vs {f.Name} ({Career.RankLabel(Career.SlotOf(f))}), {_rounds} rounds, he has {_maxHp:0} health.");
    }

    static string PlayerName()
    {
        // Falls back to a generic name when there is no local player, the name is blank, or
        // reading it throws.
        try { string n = Il2CppScheduleOne.PlayerScripts.Player.Local?.PlayerName; if (!string.IsNullOrWhiteSpace(n)) return n; } catch { }
        return "the challenger";
    }

    static float Yaw(Vector3 from, Vector3 to)
    {
        // Only the horizontal direction counts. If the points are within about 3 cm (squared
        // distance 0.001), world forward is used instead, giving a yaw of 0.
        Vector3 d = to - from; d.y = 0;
        return Quaternion.LookRotation(d.sqrMagnitude > 0.001f ? d : Vector3.forward).eulerAngles.y;
    }

    /// <summary>Scale his punches and reactions - and give him meaningful health, or a round is a two-second event.</summary>
    static void Tune()
    {
        // Difficulty is held to 0.25..4 and multiplied by the career's defence boost. The product
        // d scales his health, his damage and how often he can throw.
        float d = Career.DefenceBoost * Mathf.Clamp(FightCore.Difficulty.Value, 0.25f, 4f);
        // For example, Punches 3 and d 1.5 give 40 × 3 × 1.5 = 180 health. The result is never
        // below 30.
        _maxHp = Mathf.Max(30f, BasePunch * Opp.Punches * d);
        try { _opp.MaxHealth = _maxHp; }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: couldn't set his health ({e.Message})."); }
        // Restoring him with SelfDamage raised lets this change pass OnClubDamage.
        try { SelfDamage = true; _nat.Health.RestoreHealth(); } catch { } finally { SelfDamage = false; }
        // _maxHp is re-read from the native health, so the HUD and scoring use the value the game
        // actually holds. If that read fails, the computed value stays.
        try { _maxHp = Mathf.Max(1f, _nat.Health.MaxHealth); _lastHp = _nat.Health.Health; }
        catch { _lastHp = _maxHp; }
        if (_cb == null) return;
        try
        {
            var vpw = _cb.VirtualPunchWeapon;
            // The game's untouched values are logged before the changes below overwrite them.
            if (!_loggedDefaults)
            {
                _loggedDefaults = true;
                string mine = "";
                try { var pc = Il2CppScheduleOne.PlayerScripts.Player.Local.GetComponentInChildren<Il2CppScheduleOne.Combat.PunchController>(true); if (pc != null) mine = $"; your punches {pc.MinPunchDamage:0.#}-{pc.MaxPunchDamage:0.#}"; } catch { }
                FightCore.Log?.Msg($"Prize Fighter: game fist defaults - damage {vpw?.Damage:0.#}, cooldown {vpw?.CooldownDuration:0.##}s, range {vpw?.AttackRange:0.##}, move speed {_cb.DefaultMovementSpeed:0.##}{mine}.");
            }
            if (vpw != null)
            {
                // His damage is Hit × d. His cooldown is divided by 1 plus 40% of d's excess over
                // 1: d 2 turns a 1.0 s cooldown into about 0.71 s, while d 0.5 divides by 0.8 and
                // makes it longer.
                vpw.Damage = Opp.Hit * d;
                vpw.CooldownDuration = Opp.Cooldown / (1f + (d - 1f) * 0.4f);
            }
            // These limits keep the combat behaviour from dropping the player as its target during
            // the bout.
            _cb.GiveUpRange = 40f;                        // never give up on you mid-fight
            _cb.GiveUpAfterSuccessfulHits = 100000;
            _cb.DefaultSearchTime = 60f;
            // His Move rating from 0 to 1 maps to speeds from 0.35 to 0.85; for example, 0.5 gives
            // 0.6.
            _cb.DefaultMovementSpeed = Mathf.Lerp(0.35f, 0.85f, Opp.Move);
        }
        catch (Exception e)
        {
            FightCore.Log?.Warning($"Prize Fighter: couldn't tune his fists ({e.Message}).");
        }
    }

    // ---- the loop -------------------------------------------------------------------------

    public static void Update()
    {
        // Nothing runs without a fight. A missing local player or a gone opponent calls the bout
        // off.
        if (_phase == Phase.None) return;
        if (Il2CppScheduleOne.PlayerScripts.Player.Local == null || !Roster.Alive(_opp)) { Abort("The fight was called off."); return; }
        float dt = Time.deltaTime;
        // Any exception in one frame's step is logged, and the fight carries on next frame.
        try
        {
            // Every frame outside the intro, held items are put away and punching is turned back
            // on if something switched it off.
            if (_phase != Phase.Intro) Fists(false);
            // Called in every phase so the guard pose eases back down when blocking stops or the
            // round ends.
            BlockPose(_phase == Phase.Round && _blocking, dt);

            switch (_phase)
            {
                case Phase.Intro: UpdateIntro(dt); break;
                case Phase.Round: UpdateRound(dt); break;
                case Phase.Rest: UpdateRest(dt); break;
                // While he lies down and after the result, his ragdoll keeps being pulled back
                // inside the ropes.
                case Phase.OppDown: KeepOppInRing(); UpdateOppDown(dt); break;
                case Phase.YouDown: UpdateYouDown(dt); break;
                case Phase.Over: KeepOppInRing(); UpdateOver(dt); break;
            }
        }
        catch (Exception e) { FightCore.Log?.Warning("Prize Fighter: " + e.Message); }
    }

    /// <summary>After the game has posed him: while the count or the result is on, the referee's
    /// arm stays raised. The arm is looked up again when he is a new object.</summary>
    public static void LateUpdate()
    {
        // Runs after the game has posed him, so this rotation wins for the frame. It does nothing
        // once _refPoseUntil has passed or the referee is gone.
        if (Time.time >= _refPoseUntil || !Roster.Alive(Roster.Ref)) return;
        var go = Roster.Ref.gameObject;
        // The child transforms are only searched when the cache is empty or the referee object has
        // changed.
        if (_refArm == null || _refArmOwner != go.Pointer)
        {
            _refArm = null;
            _refArmOwner = go.Pointer;
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
                if (t.name == "mixamorig:RightArm") { _refArm = t; break; }
        }
        // Straight up from the shoulder.
        if (_refArm != null) _refArm.localRotation = Quaternion.Euler(0f, 0f, 80f);
    }

    static void UpdateIntro(float dt)
    {
        _timer -= dt;
        // Each line waits out its own gap. Once all lines are shown, round one starts after the
        // last gap.
        if (_timer > 0) return;
        if (_introStep < Intro.Count)
        {
            Banner(Intro[_introStep], null, 2.9f, _introStep == 4 ? new Color(1f, 0.9f, 0.6f) : Color.white, false, true);
            if (_introStep == 1 || _introStep == 2) { Arena.Cheer(0.85f); Sound.Cheer(Arena.RingCenter, 0.55f); }
            _timer = _introStep == 1 || _introStep == 2 ? 3.4f : 2.8f;
            _introStep++;
            return;
        }
        StartRound(1);
    }

    static void StartRound(int n)
    {
        _round = n;
        // Round length is held to 20..300 seconds.
        _clock = Mathf.Clamp(FightCore.RoundSeconds.Value, 20f, 300f);
        _phase = Phase.Round;
        Sound.Ring(Arena.W(-5.05f, 1.2f, -1.2f), 1);
        Banner($"ROUND {n}", n == _rounds ? "Final round!" : "FIGHT!", 1.8f, new Color(1f, 0.85f, 0.4f));
        Arena.SetMood(0.45f);
        Arena.Cheer(0.7f);
        Roster.Free(_opp);
        if (Roster.Ref != null) Roster.Free(Roster.Ref);
        // These timers are set to 0 so the first re-attack check and referee move happen on the
        // first frame; the out-of-ring seconds start fresh.
        _nextOrder = 0f; _nextRef = 0f; _retreatUntil = 0f; _outOfRing = 0;
        // Records his weapon's current last use time, so a punch from before this round isn't read
        // as a new swing.
        try { _lastSwing = _cb?.VirtualPunchWeapon != null ? _cb.VirtualPunchWeapon.LastUseTime : 0f; } catch { }
        Attack();
    }

    static void Attack()
    {
        try
        {
            var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
            if (player == null) return;
            // Sets the local player's game object as his target through the API's combat
            // behaviour.
            _opp.CombatBehaviour.SetAndAttackTarget(new GoEntity(player.gameObject));
        }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: he won't fight ({e.Message})."); }
    }

    static void StandDown()
    {
        // Only disables when the behaviour is active or enabled, so repeated calls do nothing
        // more.
        try { if (_cb != null && (_cb.Active || _cb.Enabled)) _cb.Disable(); } catch { }
    }

    static void Walk(S1API.Entities.NPC n, Vector3 to)
    {
        try { if (Roster.Alive(n)) n.Movement.SetDestination(to); } catch { }
    }

    static void UpdateRound(float dt)
    {
        Vector3 me = Il2CppScheduleOne.PlayerScripts.Player.Local.transform.position;
        _clock -= dt;
        // Holding the right mouse button guards, except while the club's menu is open.
        _blocking = ZenroLix.InputUtil.MouseHeld(1) && !Club.MenuOpen;

        // Damage is measured before the down check, so the blow that floors him still counts for
        // the round.
        TrackDamage();

        // A knockdown ends this frame's round logic. _clock is only decreased in this method, so
        // the round clock stands still during the count.
        if (OppIsDown()) { OppDown(); return; }

        float now = Time.time;

        // slick fighters sometimes step back after throwing
        bool swung = false;
        // A new swing is detected when the weapon's last use time moves past the one last seen.
        try { var vpw = _cb?.VirtualPunchWeapon; if (vpw != null && vpw.LastUseTime > _lastSwing + 0.01f) { _lastSwing = vpw.LastUseTime; swung = true; } } catch { }
        // After a new swing, a slick style that isn't already retreating steps back with a 45%
        // chance. His combat behaviour is disabled, and he walks 1.8 m directly away from the
        // player to a point kept inside the ropes.
        if (swung && now > _retreatUntil && Slick() && UnityEngine.Random.value < 0.45f)
        {
            StandDown();
            Vector3 away = _opp.gameObject.transform.position - me; away.y = 0;
            Vector3 dest = ClampRing(_opp.gameObject.transform.position + away.normalized * 1.8f);
            Walk(_opp, dest);
            _retreatUntil = now + 0.75f;
            // The re-attack check is pushed to the end of the retreat, so he isn't sent back in
            // until the 0.75 s step back is over.
            _nextOrder = _retreatUntil;
        }

        if (now >= _nextOrder)
        {
            // Every 1.2 s, if his combat behaviour is not active (after a retreat, for example),
            // he is set on the player again.
            _nextOrder = now + 1.2f;
            bool active = false;
            try { active = _cb != null && _cb.Active; } catch { }
            if (!active) Attack();
        }

        // Every 0.8 s the referee walks to a point 2.1 m to one side of the midpoint between the
        // two fighters.
        if (now >= _nextRef && Roster.Ref != null)
        {
            _nextRef = now + 0.8f;
            Vector3 oppPos = _opp.gameObject.transform.position;
            Vector3 mid = (oppPos + me) * 0.5f;
            Vector3 side = oppPos - me; side.y = 0;
            Vector3 perp = Vector3.Cross(Vector3.up, side.sqrMagnitude > 0.01f ? side.normalized : Vector3.forward);
            // The side the referee already stands on is kept, so he doesn't walk between the
            // fighters.
            if (Vector3.Dot(Roster.Ref.gameObject.transform.position - mid, perp) < 0f) perp = -perp;
            Walk(Roster.Ref, ClampRing(mid + perp * 2.1f));
        }

        // Ten seconds outside the ropes without stepping back in disqualifies the player, and
        // stepping back in resets the count. For example, after 3.4 s outside, the ticker shows 7.
        if (!Arena.InRing(me))
        {
            _outOfRing += dt;
            Ticker($"Get back in the ring! {Mathf.CeilToInt(10f - _outOfRing)}", 0.2f);
            if (_outOfRing > 10f) { End(false, false, "Disqualified for leaving the ring"); return; }
        }
        else _outOfRing = 0f;

        // EndRound decides between a rest and the judges' decision.
        if (_clock <= 0f) EndRound();
    }

    static bool Slick()
    {
        // These styles may step back after swinging; any other style keeps pressing.
        return Opp.Style == Style.Jabber || Opp.Style == Style.Speedster || Opp.Style == Style.Counter
            || Opp.Style == Style.Combo || Opp.Style == Style.Champion;
    }

    // ---- going down and getting up ----------------------------------------------------------

    static Vector3 RagdollCenter()
    {
        // Averages the positions of his simulated (non-kinematic) rigidbodies, which is where the
        // ragdoll lies. If none are simulated or the lookup fails, his transform position is used.
        try
        {
            Vector3 c = Vector3.zero; int n = 0;
            foreach (var rb in _opp.gameObject.GetComponentsInChildren<Rigidbody>())
                if (rb != null && !rb.isKinematic) { c += rb.position; n++; }
            if (n > 0) return c / n;
        }
        catch { }
        return _opp.gameObject.transform.position;
    }

    /// <summary>
    /// Where he fell, captured at the get-up. Zero means unset, and StandBackUp then uses his
    /// current transform.
    /// </summary>
    static Vector3 _downAt;

    static void StandBackUp()
    {
        try
        {
            // The stand point is kept inside the ropes at canvas height, and he is turned to face
            // the player.
            Vector3 to = ClampRing(_downAt == Vector3.zero ? _opp.gameObject.transform.position : _downAt);
            Vector3 me = Il2CppScheduleOne.PlayerScripts.Player.Local.transform.position;
            Roster.Place(_opp, to, Yaw(to, me), true);
            // His gloves are put back on after he is placed.
            Gloves.Put(_opp.gameObject, Opp.Gloves, -1);
            Roster.Free(_opp);
        }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: getting him back up ({e.Message})."); }
        // Cleared so a later get-up doesn't reuse an old position.
        _downAt = Vector3.zero;
    }

    // ---- your own fists -------------------------------------------------------------------

    /// <summary>You have fists - there's no reason to carry anything. Stop anything being in your
    /// hands, keep the game's own punching working (force it when you're on your feet again).</summary>
    static void Fists(bool force)
    {
        try
        {
            var inv = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
            if (inv != null)
            {
                // Equipping is turned back on if it was off, then anything held is unequipped,
                // leaving bare hands.
                if (!inv.EquippingEnabled) inv.SetEquippingEnabled(true);
                if (inv.isAnythingEquipped) inv.Equip(null);
            }
        }
        catch { }
        try
        {
            var pc = Il2CppScheduleOne.PlayerScripts.Player.Local?.GetComponentInChildren<Il2CppScheduleOne.Combat.PunchController>(true);
            // Without force, it only acts when punching has been switched off.
            if (pc != null && (force || !pc.PunchingEnabled)) pc.SetPunchingEnabled(true);
        }
        catch { }
    }

    /// <summary>Lift your hands and tuck in a little by moving the first-person arms.</summary>
    static void BlockPose(bool on, float dt, bool reset = false)
    {
        try
        {
            var va = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.PlayerScripts.ViewmodelAvatar>.Instance;
            var t = va != null ? va.transform : null;
            if (t == null) return;
            // A new viewmodel transform (first use or respawn) has its rest position stored and
            // the blend zeroed. The offsets are always applied relative to that stored position.
            if (_vm != t) { _vm = t; _vmBase = t.localPosition; _blockK = 0f; }   // found or respawned again
            if (reset) { t.localPosition = _vmBase; _blockK = 0f; return; }
            // The blend moves at 9 per second, so a full raise or drop takes about 0.11 s. At full
            // guard the arms sit 0.09 up and 0.06 back.
            _blockK = Mathf.MoveTowards(_blockK, on ? 1f : 0f, dt * 9f);
            t.localPosition = _vmBase + new Vector3(0f, 0.09f, -0.06f) * _blockK;
        }
        catch { }
    }

    /// <summary>If his ragdoll has drifted outside the ropes or sunk below the canvas, pull it
    /// back in and stop it moving.</summary>
    static void KeepOppInRing()
    {
        try
        {
            if (_opp == null || _opp.gameObject == null) return;
            // Only simulated rigidbodies are averaged and moved; kinematic ones stay where they
            // are.
            var bodies = _opp.gameObject.GetComponentsInChildren<Rigidbody>();
            if (bodies == null || bodies.Length == 0) return;
            Vector3 sum = Vector3.zero; int n = 0;
            foreach (var rb in bodies)
                if (rb != null && !rb.isKinematic) { sum += rb.position; n++; }
            if (n == 0) return;
            Vector3 rel = sum / n - Arena.Origin;
            const float limit = 2.9f;
            Vector3 fix = Vector3.zero;
            // The ragdoll's centre is pulled back to within ±2.9 m of the ring origin on each
            // horizontal axis. For example, a centre at x 3.4 is shifted by -0.5.
            if (rel.x > limit) fix.x = limit - rel.x; else if (rel.x < -limit) fix.x = -limit - rel.x;
            if (rel.z > limit) fix.z = limit - rel.z; else if (rel.z < -limit) fix.z = -limit - rel.z;
            // A centre less than 0.75 m above the origin is lifted to 1.25 m.
            if (rel.y < 0.75f) fix.y = 1.25f - rel.y;
            // Tiny corrections are skipped. Otherwise every body shifts by the same offset and
            // loses its velocity, so the ragdoll keeps its shape.
            if (fix.sqrMagnitude < 0.0001f) return;
            foreach (var rb in bodies)
            {
                if (rb == null || rb.isKinematic) continue;
                rb.position += fix;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }
        catch { }
    }

    static Vector3 ClampRing(Vector3 w)
    {
        Vector3 r = w - Arena.Origin;
        // Destinations are kept within ±2.65 m of the ring origin on x and z, tighter than
        // KeepOppInRing's 2.9 m, and set 1.05 m above the origin.
        float limit = 2.65f;
        r.x = Mathf.Clamp(r.x, -limit, limit);
        r.z = Mathf.Clamp(r.z, -limit, limit);
        r.y = 1.05f;
        return Arena.Origin + r;
    }

    static Transform _vm;
    static Vector3 _vmBase;
    static float _blockK;

    // ---- damage ---------------------------------------------------------------------------

    /// <summary>He's down if he's knocked out, unconscious or out of health.</summary>
    static bool OppIsDown()
    {
        // Any exception counts as not down, so a failed read never starts a count.
        try { return _nat.Health.IsKnockedOut || !_opp.IsConscious || _nat.Health.Health <= 0.01f; }
        catch { return false; }
    }

    static void TrackDamage()
    {
        float h;
        try { h = _nat.Health.Health; } catch { return; }
        // Only drops during a round with a valid slot are scored, including drops during the rest.
        // A rise only updates _lastHp.
        if (h < _lastHp - 0.01f && _round >= 1 && _round < Dealt.Count)
        {
            // The loss is a fraction of his maximum. With _maxHp 200, health falling from 150 to
            // 120 adds 0.15 to the round, and being over 0.12, it brings "Big shot!".
            float lost = (_lastHp - h) / _maxHp;
            Dealt[_round] += lost;
            if (lost > 0.12f) { Arena.Cheer(0.65f); Ticker("Big shot!", 0.8f); }
            else Arena.Cheer(0.4f);
        }
        _lastHp = h;
    }

    // ---- rounds ---------------------------------------------------------------------------

    static void EndRound()
    {
        // After the final round the judges decide; earlier rounds lead to the rest phase.
        Sound.Ring(Arena.W(-5.05f, 1.2f, -1.2f), 3);
        StandDown();
        if (_round >= _rounds) { Decision(); return; }

        _phase = Phase.Rest;
        _timer = RestSeconds;
        Banner($"END OF ROUND {_round}", "Back to your corner", 2.5f, Color.white);
        Walk(_opp, Arena.BlueCorner);
        if (Roster.Ref != null) Walk(Roster.Ref, Arena.RefStart);
        Arena.SetMood(0.25f);
        // breathe between rounds
        try
        {
            var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
            // The player gets 15 health back, capped at the maximum, and full stamina.
            player.Health.SetHealth(Mathf.Min(Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth.MaxHealth, player.Health.CurrentHealth + 15f));
        }
        catch { }
        try { Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance?.SetStamina(Il2CppScheduleOne.PlayerScripts.PlayerMovement.StaminaReserveMax, false); } catch { }
        // He recovers up to 8% of his maximum.
        HealOpp(0.08f);
        Corner();
    }

    static void HealOpp(float frac)
    {
        try
        {
            float cur = _nat.Health.Health;
            // The heal is capped at what is missing: with _maxHp 200 and health at 190, it heals
            // 10 rather than 16. At full health nothing happens.
            float amt = Mathf.Min(_maxHp * frac, _maxHp - cur);
            if (amt <= 0) return;
            SelfDamage = true;
            // Healing goes through TakeDamage with a negative amount, while SelfDamage lets it
            // past OnClubDamage.
            _nat.Health.TakeDamage(-amt, false);
        }
        catch { }
        finally { SelfDamage = false; }
        // Re-baselined so later drops are measured from the healed value.
        try { _lastHp = _nat.Health.Health; } catch { }
    }

    static void Corner()
    {
        float d = _round < Dealt.Count ? Dealt[_round] : 0;
        float t = _round < Taken.Count ? Taken[_round] : 0;
        // A side takes the round when its figure is more than 1.3 times the other's. For example,
        // 0.26 dealt against 0.18 taken (limit 0.234) gives "You took that round".
        string lead = d > t * 1.3f ? "You took that round."
                    : t > d * 1.3f ? "He took that round."
                    : "Close round.";
        string advice = Opp.Style switch
        {
            Style.Brawler or Style.Puncher => "Make him miss, then make him pay.",
            Style.Jabber or Style.Speedster => "Cut the ring off, don't chase him round it.",
            Style.Wall => "Keep throwing. He can't block everything.",
            Style.Counter => "Don't fall in with wild shots. Feint, then hit.",
            Style.Pressure or Style.Combo => "Guard up when he comes in, answer when he stops.",
            _ => "Stay sharp, keep your hands up.",
        };
        Ticker($"Your corner: \"{lead} {advice}\"", 6f);
    }

    static void UpdateRest(float dt)
    {
        _timer -= dt;
        TrackDamage();
        // Fires once, on the frame the rest timer crosses 3 s.
        if (_timer <= 3f && _timer + dt > 3f) Ticker("Seconds out...", 2.5f);
        if (_timer <= 0f) StartRound(_round + 1);
    }

    // ---- knockdowns -----------------------------------------------------------------------

    static void OppDown()
    {
        _phase = Phase.OppDown;
        _oppDowns++;
        if (_round < DownsOpp.Count) DownsOpp[_round]++;
        StandDown();
        Sound.Canvas(_opp.gameObject.transform.position);
        Sound.Cheer(Arena.RingCenter, 0.9f);
        Arena.Cheer(1f);
        Banner("KNOCKDOWN!", Opp.Short + " is down!", 1.6f, new Color(1f, 0.85f, 0.3f));

        // His chance to rise is Chin scaled by the defence boost and capped at 0.97. Chin 0.8 with
        // boost 1 gives 0.8 on the first knockdown and 0.44 on the second; after a third he never
        // rises.
        float chin = Mathf.Min(0.97f, Opp.Chin * (0.9f + 0.1f * Career.DefenceBoost));
        _oppGetsUp = _oppDowns < 3 && UnityEngine.Random.value < (_oppDowns == 1 ? chin : chin * 0.55f);
        // The integer Range excludes its top value, so he rises on a count from 4 to 8.
        _getUpAt = UnityEngine.Random.Range(4, 9);
        _count = 0;
        // The first count comes after 1.5 s, and later counts every 1.05 s.
        _timer = 1.5f;
        _rising = false;
        // The referee walks to a point 1.1 m from him, toward the player.
        if (Roster.Ref != null) Walk(Roster.Ref, ClampRing(_opp.gameObject.transform.position + (Il2CppScheduleOne.PlayerScripts.Player.Local.transform.position - _opp.gameObject.transform.position).normalized * 1.1f));
        Ticker("Go to a neutral corner!", 2.5f);
    }

    static void UpdateOppDown(float dt)
    {
        _timer -= dt;
        if (_rising)
        {
            // After the 1.8 s rise pause the phase goes back to Round without calling StartRound,
            // so the round clock carries on where it stopped.
            if (_timer <= 0)
            {
                _rising = false;
                _phase = Phase.Round;
                Banner("BOX!", null, 1f, Color.white);
                Arena.SetMood(0.5f);
                Attack();
            }
            return;
        }
        // Each tick adds one to the count, shows it large and raises the referee's arm for 0.6 s
        // of the 1.05 s gap.
        if (_timer > 0) return;

        _count++;
        _timer = 1.05f;
        Sound.Count(_opp.gameObject.transform.position);
        Banner(_count.ToString(), _count >= 8 ? "He's not moving..." : null, 0.95f, Color.white, big: true);
        _refPoseUntil = Time.time + 0.6f;

        if (_oppGetsUp && _count >= _getUpAt)
        {
            // He gets up where he fell, kept inside the ropes.
            _downAt = RagdollCenter();
            // His resting point is taken before the revive. The revive runs with SelfDamage raised
            // so it passes OnClubDamage.
            try { SelfDamage = true; _opp.Revive(); } catch { } finally { SelfDamage = false; }
            // He comes back up with only part of his health.
            float max = _oppDowns == 1 ? 0.60f : 0.42f;
            // The target is 60% of his maximum after the first knockdown and 42% after the second;
            // with _maxHp 200, that is 120 or 84.
            try
            {
                float cur = _nat.Health.Health;
                float want = _maxHp * max;
                SelfDamage = true;
                // Health is moved to the target by passing cur - want. That amount is negative
                // when he is below the target, the same way HealOpp passes a negative amount.
                if (cur > want) _nat.Health.TakeDamage(cur - want, false);
                else if (cur < want) _nat.Health.TakeDamage(cur - want, false);
            }
            catch { }
            finally { SelfDamage = false; }
            // Re-baselined so the health reset isn't scored as damage dealt.
            try { _lastHp = _nat.Health.Health; } catch { }
            StandBackUp();
            Banner($"He beats the count at {_count}!", "Lou wipes his gloves...", 1.6f, new Color(1f, 0.85f, 0.4f));
            Arena.Cheer(0.8f);
            _rising = true;
            _timer = 1.8f;
        }
        else if (_count >= 10)
        {
            // If the count reaches ten without a rise, it is a knockout; after three knockdowns
            // the result is reported as a TKO.
            Sound.Ring(Arena.W(-5.05f, 1.2f, -1.2f), 6);
            End(true, true, _oppDowns >= 3 ? $"TKO (three knockdowns) in round {_round}" : $"Knockout in round {_round}");
        }
    }

    // ---- being hit ------------------------------------------------------------------------

    public static bool OnPlayerDamage(ref float damage)
    {
        if (_phase == Phase.None) return true;              // no fight on: normal rules
        if (_phase != Phase.Round) return false;            // between rounds / down: nobody hits anyone
        // Guarding cuts the hit to 35% and costs stamina of 2.5 times the reduced hit; a 20 hit
        // lands as 7 and drains 17.5 stamina.
        if (_blocking)
        {
            damage *= 0.35f;
            try { Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance?.ChangeStamina(-damage * 2.5f, true); } catch { }
            Ticker("Blocked", 0.5f);
        }
        // Taken adds the post-guard damage divided by 100, so a 7 hit adds 0.07.
        if (_round < Taken.Count) Taken[_round] += damage / 100f;

        float cur = 100f;
        try { cur = Il2CppScheduleOne.PlayerScripts.Player.Local.Health.CurrentHealth; } catch { }
        // A hit that would leave the player at 0.5 health or less is refused, and YouDown runs
        // instead.
        if (cur - damage <= 0.5f) { YouDown(); return false; }

        Arena.Cheer(0.35f);
        return true;
    }

    /// <summary>A hit on one of the club's people. Nobody of the club is hit lethally; the bout's
    /// own health changes pass. Only the man you're fighting, in a live round, takes the punch, and
    /// he blocks with his Block chance: a blocked punch lands at 35%, as your guard does.</summary>
    public static bool OnClubDamage(Il2CppScheduleOne.NPCs.NPC npc, ref float damage, ref bool isLethal)
    {
        // isLethal is cleared for every club member, whatever the outcome.
        isLethal = false;
        if (SelfDamage) return true;
        // Outside a live round, and for anyone but the current opponent, the hit is refused.
        if (_phase != Phase.Round || _nat == null || npc != _nat) return false;
        // His Block value is used as a 0..1 chance per punch.
        if (UnityEngine.Random.value < Opp.Block) damage *= 0.35f;
        return true;
    }

    static void YouDown()
    {
        _phase = Phase.YouDown;
        _youDowns++;
        if (_round < DownsYou.Count) DownsYou[_round]++;
        StandDown();
        var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
        // Health is set to 1 so the count starts with a living player.
        try { player.Health.SetHealth(1f); } catch { }
        Sound.Canvas(player.transform.position);
        Sound.Cheer(Arena.RingCenter, 0.8f);
        Arena.Cheer(0.95f);
        Vector3 mine = player.transform.position;
        Vector3 c0 = Arena.NeutralCorner(0), c1 = Arena.NeutralCorner(1);
        // He walks to whichever neutral corner is farther from the player.
        Walk(_opp, (c0 - mine).sqrMagnitude > (c1 - mine).sqrMagnitude ? c0 : c1);
        if (Roster.Ref != null) Walk(Roster.Ref, ClampRing(mine + Vector3.right * 1.1f));

        // camera flat on the canvas
        try
        {
            var pm = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
            if (pm != null) pm.CanMove = false;
            var cam = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerCamera>.Instance;
            if (cam != null)
            {
                Vector3 fwd = player.transform.forward;
                // The camera sits 0.32 m up and 0.2 m behind the player, looking mostly upward.
                // Looking and moving stay off until CameraUp.
                Vector3 pos = mine + Vector3.up * 0.32f - fwd * 0.2f;
                cam.OverrideTransform(pos, Quaternion.LookRotation(Vector3.up * 0.95f + fwd * 0.3f, -fwd), 0.35f, false);
                cam.SetCanLook(false);
                _camDown = true;
            }
        }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: knockdown camera ({e.Message})."); }

        _count = 0;
        _timer = 1.3f;
        _meter = 0f;
        Banner("YOU'RE DOWN!", _youDowns >= 3 ? "Third knockdown..." : "Mash SPACE to get up!", 1.4f, new Color(1f, 0.35f, 0.3f));
    }

    static void UpdateYouDown(float dt)
    {
        // Only the first two knockdowns allow getting up.
        if (_youDowns < 3)
        {
            // Each Space press adds 0.13 on the first knockdown and 0.09 on the second, while the
            // meter drains 0.10 per second. Rising takes at least 8 presses the first time and 12
            // the second.
            float gain = _youDowns == 1 ? 0.13f : 0.09f;
            if (FybCommon.FortifyApi.KeyDown(KeyCode.Space)) _meter += gain;
            _meter = Mathf.Clamp01(_meter - 0.10f * dt);
            // Getting up only counts before ten, and it returns before the count timer advances.
            if (_meter >= 1f && _count < 10) { GetUp(); return; }
        }
        _timer -= dt;
        if (_timer > 0) return;
        _count++;
        _timer = 1.05f;
        Sound.Count(Il2CppScheduleOne.PlayerScripts.Player.Local.transform.position);
        Banner(_count.ToString(), _youDowns >= 3 ? "Three knockdowns..." : "Mash SPACE!", 0.95f, new Color(1f, 0.4f, 0.35f), big: true);
        _refPoseUntil = Time.time + 0.6f;
        // A count of ten ends the fight; after a third knockdown it ends at 4.
        if (_count >= 10 || (_youDowns >= 3 && _count >= 4))
        {
            Sound.Ring(Arena.W(-5.05f, 1.2f, -1.2f), 6);
            CameraUp();
            End(false, true, _youDowns >= 3 ? $"TKO (three knockdowns) in round {_round}" : $"Knocked out in round {_round}");
        }
    }

    static void GetUp()
    {
        CameraUp();
        // The player comes back with 45 health after the first knockdown and 30 after the second.
        float health = _youDowns == 1 ? 45f : 30f;
        try { Il2CppScheduleOne.PlayerScripts.Player.Local.Health.SetHealth(health); } catch { }
        Banner($"You're up at {_count}!", "Lou checks your eyes... fight on!", 1.6f, new Color(0.6f, 1f, 0.6f));
        Arena.Cheer(0.85f);
        Sound.Cheer(Arena.RingCenter, 0.6f);
        _phase = Phase.Round;
        // The re-attack check waits 1.5 s, so he isn't sent at the player the moment the player
        // stands.
        _nextOrder = Time.time + 1.5f;
    }

    static void CameraUp()
    {
        // Does nothing unless YouDown set the override, so End and Wrap can call it every time.
        if (!_camDown) return;
        _camDown = false;
        try
        {
            var cam = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerCamera>.Instance;
            if (cam != null) { cam.StopTransformOverride(0.4f, true, false); cam.SetCanLook(true); }
        }
        catch { }
        try
        {
            var pm = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
            if (pm != null) pm.CanMove = true;
        }
        catch { }
    }

    // ---- the bell -------------------------------------------------------------------------

    static void Decision()
    {
        // Seeded from the tick count, so each decision draws fresh noise.
        var rnd = new System.Random(Environment.TickCount);
        int mine = 0, other = 0;
        var cards = new List<string>();
        // Three judges each score every round with their own noise.
        for (int judge = 0; judge < 3; judge++)
        {
            int a = 0, b = 0;
            for (int r = 1; r <= _rounds && r < Dealt.Count; r++)
            {
                // Each side's round figure gets up to ±0.03 of noise, and the player's damage
                // taken is weighted at 0.8.
                float m = Dealt[r] + (float)(rnd.NextDouble() - 0.5) * 0.06f;
                float him = Taken[r] * 0.8f + (float)(rnd.NextDouble() - 0.5) * 0.06f;
                int myPoints = 10, hisPoints = 10;
                // A gap above 0.02 scores 10-9, otherwise 10-10, and each knockdown that round
                // costs one more point. Dealt 0.30 against 0.25 × 0.8 = 0.20, with one knockdown
                // of him, gives 10-8.
                if (m > him + 0.02f) hisPoints = 9; else if (him > m + 0.02f) myPoints = 9;
                myPoints -= DownsYou[r]; hisPoints -= DownsOpp[r];
                a += myPoints; b += hisPoints;
            }
            cards.Add($"{a}-{b}");
            // A level card counts for neither side.
            if (a > b) mine++; else if (b > a) other++;
        }
        bool win = mine > other;
        bool draw = mine == other;
        // Three cards for the winner is unanimous, a win with no cards for the loser is majority,
        // and a 2-1 win is split. For example, cards of 29-28, 29-28 and 28-28 give a majority
        // win.
        string how = win ? (mine == 3 ? "Unanimous decision" : other == 0 ? "Majority decision" : "Split decision")
                         : draw ? "Draw"
                         : (other == 3 ? "Unanimous decision" : mine == 0 ? "Majority decision" : "Split decision");
        how = how + " (" + string.Join(", ", cards) + ")";
        if (draw) EndDraw(how);
        else End(win, false, how);
    }

    static void End(bool youWin, bool ko, string how)
    {
        StandDown();
        CameraUp();
        bool crowned = false;
        int purse;
        if (youWin)
        {
            purse = Career.Purse(Opp);
            // A knockout adds 20% to the purse and rounds it to a multiple of 5; 1010 becomes
            // 1210.
            if (ko) purse = Mathf.RoundToInt(purse * 1.2f / 5f) * 5;   // knockout bonus
            bool wasChamp = Career.Champion;
            Career.RecordWin(Opp, ko, purse);
            // Crowned only when this win turned a non-champion into the champion.
            crowned = !wasChamp && Career.Champion;
            Banner(crowned ? "AND THE NEW..." : "YOU WIN!", $"{how}  -  ${purse:N0}", 6f, new Color(0.55f, 1f, 0.55f));
            if (crowned) GiveBelt();
        }
        else
        {
            // A loss pays the show money.
            purse = Career.ShowMoney(Opp);
            bool lostChamp = Career.Champion;
            Career.RecordLoss(Opp, purse);
            Banner(lostChamp ? "THE BELT IS GONE" : "YOU LOSE", $"{how}  -  ${purse:N0} for showing up", 6f, new Color(1f, 0.5f, 0.45f));
        }
        Club.Pay(purse, "purse");
        // The career is saved after the result and the payment have both been recorded.
        Career.Save();
        Sound.Cheer(Arena.RingCenter, youWin ? 1f : 0.6f);
        Arena.Cheer(youWin ? 1f : 0.6f);
        Arena.SetMood(0.3f);
        // The referee's arm stays up for 4 s, and the result shows for 7 s before Wrap.
        _refPoseUntil = Time.time + 4f;
        _phase = Phase.Over;
        _timer = 7f;
        FightCore.Log?.Msg($"Prize Fighter: {(youWin ? "won" : "lost")} vs {Opp.Name} - {how}. Paid ${purse:N0}. Now {Career.RankName}, {Career.Record}.");

        // The closing ticker is either the coronation, the next ranked opponent, or the
        // title-defence count.
        if (crowned) { Ticker($"...CHAMPION OF THE IRON BELL, {PlayerName().ToUpperInvariant()}!", 6f); FybCommon.FortifyApi.Notify("Iron Bell Boxing", "You're the champion! The belt is yours."); }
        else if (youWin && !Career.Champion) Ticker($"You're now ranked {Career.RankName}. Next up: {Career.NextOpponent().Short}.", 6f);
        else if (youWin) Ticker($"Title defence #{Career.Defenses} in the books.", 6f);
    }

    static void EndDraw(string how)
    {
        StandDown();
        CameraUp();
        // A draw pays twice the show money.
        int each = Career.ShowMoney(Opp) * 2;   // a draw is a paid-night result
        Career.RecordDraw(Opp, each);
        Club.Pay(each, "purse");
        Career.Save();
        Banner("DRAW", $"{how}  -  ${each:N0}", 6f, new Color(1f, 0.9f, 0.5f));
        Arena.SetMood(0.3f);
        _phase = Phase.Over;
        _timer = 7f;
        FightCore.Log?.Msg($"Prize Fighter: draw with {Opp.Name} - {how}.");
    }

    static void GiveBelt()
    {
        // If the belt can't be given, BeltOwed is set and the player is told to collect it at the
        // desk.
        if (!Belt.Give()) { Career.BeltOwed = true; FybCommon.FortifyApi.Notify("Iron Bell Boxing", "Your pockets are full: collect your belt from Sal at the desk."); }
    }

    /// <summary>Dev hook: drop his health to zero in one move and let the knockdown run as normal.</summary>
    public static void DevKnockHimDown()
    {
        if (_phase != Phase.Round || _nat == null) return;
        // Deals his current health plus 1 with SelfDamage raised. The next UpdateRound sees him
        // down and runs the normal count.
        try { float h = _nat.Health.Health; SelfDamage = true; _nat.Health.TakeDamage(h + 1f, false); }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter dev: knockdown ({e.Message})."); }
        finally { SelfDamage = false; }
        FightCore.Log?.Msg("Prize Fighter dev: knocked him down.");
    }

    /// <summary>Dev hook: drive you down through the same count as a real knockdown.</summary>
    public static void DevKnockYouDown()
    {
        if (_phase != Phase.Round) return;
        YouDown();
        FightCore.Log?.Msg("Prize Fighter dev: knocked you down.");
    }

    // ---- wrapping up -----------------------------------------------------------------------

    static void UpdateOver(float dt)
    {
        _timer -= dt;
        // The Over phase lasts until its 7 s timer runs out.
        if (_timer <= 0) Wrap();
    }

    static void Wrap()
    {
        // The phase goes to None first, so Active is already false while everything is restored.
        _phase = Phase.None;
        CameraUp();
        Arena.SetRopesClosed(false);
        try
        {
            // The player's health returns to the pre-fight value, at least 25 and no more than the
            // maximum; starting at 10 leaves the player with 25.
            float hp = Mathf.Clamp(Mathf.Max(_startHealth, 25f), 1f, Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth.MaxHealth);
            Il2CppScheduleOne.PlayerScripts.Player.Local.Health.SetHealth(hp);
        }
        catch { }
        try { Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance?.SetEquippingEnabled(true); } catch { }
        BlockPose(false, 1f, reset: true);
        Gloves.RemoveFromPlayer();
        if (Roster.Alive(_opp))
        {
            // A downed opponent is revived, then given a maximum of 100 and full health, each step
            // with SelfDamage raised.
            try { if (!_opp.IsConscious) { SelfDamage = true; _opp.Revive(); } } catch { } finally { SelfDamage = false; }
            try { _opp.MaxHealth = 100f; SelfDamage = true; _nat.Health.RestoreHealth(); } catch { } finally { SelfDamage = false; }
            Roster.Place(_opp, Arena.BlueCorner, Yaw(Arena.BlueCorner, Arena.RingCenter), true);
        }
        if (Roster.Ref != null) Roster.Place(Roster.Ref, Arena.RefStart, 0, true);
        Arena.SetMood(0.16f);
        _banner = null;
    }

    /// <summary>Called when the bout is abandoned for anything else: stand him down, restore the
    /// ring and both fighters, and report a no contest.</summary>
    public static void Abort(string reason)
    {
        // Only a fight in progress is called off. With a null reason, the player is shown nothing.
        if (_phase == Phase.None) return;
        FightCore.Log?.Msg("Prize Fighter: fight called off" + (reason != null ? " - " + reason : "") + ".");
        StandDown();
        Wrap();
        if (reason != null) FybCommon.FortifyApi.Notify("Iron Bell Boxing", reason + " No contest.");
    }

    /// <summary>Scene unload / return to menu: nothing to restore, just forget.</summary>
    public static void Reset()
    {
        // Only fields are cleared; game objects, the camera and the ring are left untouched.
        _phase = Phase.None;
        _camDown = false;
        _opp = null; _nat = null; _cb = null; _lastOpp = null;
        _ticker = null; _banner = null;
    }

    static void Banner(string text, string sub, float seconds, Color c, bool big = false, bool small = false)
    {
        _banner = text; _sub = sub;
        // Banner and ticker expiry use unscaled time, so they run out even if game time is slowed.
        _bannerUntil = Time.unscaledTime + seconds;
        _bannerColor = c;
        _bannerBig = big; _bannerSmall = small;
    }

    static bool _bannerBig, _bannerSmall;

    static void Ticker(string text, float seconds)
    {
        _ticker = text;
        _tickerUntil = Time.unscaledTime + seconds;
    }

    // ---- the in-fight HUD -------------------------------------------------------------------

    public static void Draw()
    {
        // Draw only reads state. Expired text stays stored but isn't drawn.
        if (_phase == Phase.None) return;
        float w = Screen.width, h = Screen.height;
        var player = Il2CppScheduleOne.PlayerScripts.Player.Local;

        // While the player is down a red tint covers the screen, and on the first two knockdowns a
        // bar shows the get-up meter.
        if (_phase == Phase.YouDown)
        {
            FybCommon.FortifyApi.UiFill(new Rect(0, 0, w, h), new Color(0.35f, 0f, 0f, 0.35f));
            if (_youDowns < 3)
            {
                Rect bar = new(w * 0.5f - 200f, h * 0.72f, 400f, 26f);
                FybCommon.FortifyApi.UiFill(bar, new Color(0, 0, 0, 0.7f));
                FybCommon.FortifyApi.UiFill(new Rect(bar.x + 3, bar.y + 3, (bar.width - 6f) * _meter, bar.height - 6f), new Color(0.95f, 0.8f, 0.3f));
                FybCommon.FortifyApi.UiText(new Rect(bar.x, bar.y + 30f, bar.width, 24f), "Mash SPACE to get up!", 18, Color.white, TextAnchor.MiddleCenter);
            }
        }

        if (_phase == Phase.Round || _phase == Phase.Rest || _phase == Phase.OppDown || _phase == Phase.YouDown || _phase == Phase.Over)
        {
            // clock
            Rect box = new(w * 0.5f - 110f, 14f, 220f, 54f);
            FybCommon.FortifyApi.UiFill(box, new Color(0, 0, 0, 0.6f));
            // During rest the label shows whole seconds left; otherwise it shows minutes and
            // seconds, so 95.4 s reads "1:35".
            string label = _phase == Phase.Rest ? $"REST {Mathf.CeilToInt(Mathf.Max(0, _timer))}"
                        : $"{(int)Mathf.Max(0, _clock) / 60}:{(int)Mathf.Max(0, _clock) % 60:00}";
            FybCommon.FortifyApi.UiText(new Rect(box.x, box.y + 2f, box.width, 22f), $"ROUND {Mathf.Max(1, _round)} / {_rounds}", 14, new Color(0.95f, 0.8f, 0.4f), TextAnchor.MiddleCenter);
            FybCommon.FortifyApi.UiText(new Rect(box.x, box.y + 22f, box.width, 30f), label, 24, Color.white, TextAnchor.MiddleCenter);

            // the bars - yours first
            float myFrac = 0f, oppFrac = 0f;
            try { myFrac = player.Health.CurrentHealth / Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth.MaxHealth; } catch { }
            // His bar is his health over _maxHp, so after a get-up at 60% the bar is 60% full.
            try { oppFrac = _nat.Health.Health / _maxHp; } catch { }
            HealthBar(new Rect(24f, 18f, w * 0.5f - 160f, 30f), "YOU", myFrac, _youDowns, false);
            HealthBar(new Rect(w * 0.5f + 136f, 18f, w * 0.5f - 160f, 30f), Opp.Short.Replace("\"", "").ToUpperInvariant(), oppFrac, _oppDowns, true);

            if (_blocking && _phase == Phase.Round)
                FybCommon.FortifyApi.UiText(new Rect(w * 0.5f - 100f, h * 0.62f, 200f, 28f), "GUARD UP", 18, new Color(0.6f, 0.85f, 1f), TextAnchor.MiddleCenter);

            // The control tip shows while more than RoundSeconds minus 12 s remain on round one's
            // clock.
            if (_phase == Phase.Round && _round == 1 && _clock > FightCore.RoundSeconds.Value - RestSeconds)
                FybCommon.FortifyApi.UiText(new Rect(0, h - 70f, w, 24f), "Hold left mouse to load a punch, let go to throw it. Hold right mouse to guard.", 15, new Color(1, 1, 1, 0.85f), TextAnchor.MiddleCenter);
        }

        // the main banner
        if (!string.IsNullOrEmpty(_banner) && Time.unscaledTime < _bannerUntil)
        {
            // Count numbers are drawn big (96), announcement lines small on a dark panel (24), and
            // everything else at 54.
            int size = _bannerBig ? 96 : _bannerSmall ? 24 : 54;
            float bh = _bannerBig ? 120f : _bannerSmall ? 80f : 76f;
            Rect r = new(w * 0.1f, h * 0.28f, w * 0.8f, bh);
            if (_bannerSmall) FybCommon.FortifyApi.UiFill(r, new Color(0, 0, 0, 0.55f));
            FybCommon.FortifyApi.UiText(r, _banner, size, _bannerColor, TextAnchor.MiddleCenter);
            if (!string.IsNullOrEmpty(_sub))
                FybCommon.FortifyApi.UiText(new Rect(r.x, r.yMax + 4f, r.width, 30f), _sub, 20, Color.white, TextAnchor.MiddleCenter);
        }

        // the corner ticker
        if (!string.IsNullOrEmpty(_ticker) && Time.unscaledTime < _tickerUntil)
        {
            Rect r = new(w * 0.5f - 460f, h * 0.82f, 920f, 36f);
            FybCommon.FortifyApi.UiFill(r, new Color(0, 0, 0, 0.55f));
            FybCommon.FortifyApi.UiText(r, _ticker, 17, Color.white, TextAnchor.MiddleCenter);
        }
    }

    static void HealthBar(Rect r, string name, float frac, int downs, bool right)
    {
        FybCommon.FortifyApi.UiFill(r, new Color(0, 0, 0, 0.65f));
        // frac is clamped, so values outside 0..1 draw a full or empty bar.
        frac = Mathf.Clamp01(frac);
        Rect fill = new(r.x + 3f, r.y + 3f, (r.width - 6f) * frac, r.height - 6f);
        // The right-hand bar fills from its right edge, mirroring the player's bar.
        if (right) fill.x = r.xMax - 3f - fill.width;
        Color c = Color.Lerp(new Color(0.9f, 0.15f, 0.1f), new Color(0.25f, 0.85f, 0.3f), frac);
        FybCommon.FortifyApi.UiFill(fill, c);
        FybCommon.FortifyApi.UiText(new Rect(r.x + 8f, r.y, r.width - 16f, r.height), name, 15, Color.white, right ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft);
        // Up to three knockdown markers are drawn under each bar's inner edge, toward the screen
        // centre.
        for (int i = 0; i < downs && i < 3; i++)
            FybCommon.FortifyApi.UiFill(new Rect(right ? r.x + 8f + i * 16f : r.xMax - 20f - i * 16f, r.y + r.height + 4f, 12f, 12f), new Color(1f, 0.85f, 0.3f));
    }
}
