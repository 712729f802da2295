using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using FybCommon;
using Il2CppSteamworks;
using MelonLoader.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PrizeFighterMod;

/// <summary>
/// Your boxing career for this save: your rank on the ladder, how often you've beaten and lost to each
/// fighter, your record and your purses. The host keeps it in the save; a guest keeps a local copy per host.
/// You start unranked (rank 10). Beat the fighter above you and you take his place; take #1 and you're the
/// Champion, who defends against the top of the order in turn. Losing as Champion puts the winner on top
/// and you back at #1.
/// </summary>
internal static class Career
{
    internal const int Unranked = 10;
    internal const string SaveKey = "Career";

    internal static bool SignedUp;
    internal static bool BeltOwed;
    /// <summary>
    /// Rank counts eleven places, ten fighters plus you: 0 is the belt, 10 is off the ladder.
    /// </summary>
    internal static int Rank = Unranked;        // 0 = Champion; 10 = unranked
    internal static readonly int[] Beaten = new int[Unranked];     // how many times you've beaten him (per fighter)
    internal static readonly int[] LostTo = new int[Unranked];     // ...and lost
    internal static int Wins, Losses, Draws, Kos, Defenses, TitleWins, Earned;
    /// <summary>
    /// -1 means no defence yet, so no fighter is skipped by the rotation.
    /// </summary>
    internal static int LastDefender = -1;

    internal const int LicenseFee = 100;

    /// <summary>Ranking order of the fighters, top first; values are fighter indexes.</summary>
    internal static readonly int[] Order = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

    internal static bool Champion => Rank == 0;
    internal static string Record => Draws > 0 ? $"{Wins}-{Losses}-{Draws}" : $"{Wins}-{Losses}";
    internal static string RankName => RankLabel(Rank);
    /// <summary>Your next fight is a title fight: as #1 challenger and as champion.</summary>
    internal static bool NextIsTitleFight => Rank <= 1;

    /// <summary>Champion's boost, 12% per defence (counting the next one), capped at +60%.</summary>
    internal static float DefenceBoost => Champion ? 1f + Mathf.Min(0.6f, 0.12f * (Defenses + 1)) : 1f;

    /// <summary>"Champion" / "#1".."#9" / "Unranked".</summary>
    internal static string RankLabel(int r) => r <= 0 ? "Champion" : r >= Unranked ? "Unranked" : "#" + r;

    internal static void Reset()
    {
        SignedUp = false; Rank = Unranked; BeltOwed = false;
        Wins = Losses = Draws = Kos = Defenses = TitleWins = Earned = 0;
        Array.Clear(Beaten, 0, Beaten.Length);
        Array.Clear(LostTo, 0, LostTo.Length);
        LastDefender = -1;
        for (int i = 0; i < Order.Length; i++) Order[i] = i;
    }

    /// <summary>The fighter at a ladder slot right now; your own slot is skipped while you're signed up.
    /// Null for a slot outside the ladder.</summary>
    internal static FighterDef AtSlot(int slot)
    {
        // Not signed up, the excluded slot is 11, past the ladder, so no slot shifts.
        int excluded = SignedUp ? Rank : Unranked + 1;
        // With Rank 3, slots 0-2 read Order[0..2] and slots 4-10 read Order[3..9].
        int i = slot < excluded ? slot : slot - 1;
        return i < 0 || i >= Order.Length ? null : Fighters[Order[i]];
    }

    /// <summary>Ladder slot a fighter occupies, shifted down one if you rank above him.</summary>
    internal static int SlotOf(FighterDef f)
    {
        int i = Array.IndexOf(Order, f.Index);
        int self = SignedUp ? Rank : Unranked + 1;                 // you're here
        // With Rank 3, a fighter at Order[5] sits in slot 6.
        return i >= self ? i + 1 : i;
    }

    /// <summary>The man you box next: the fighter just above you, or as champion the top contender first,
    /// then the top four in turn (never the same one twice running).</summary>
    internal static FighterDef NextOpponent()
    {
        // Off the belt you fight Order[Rank - 1], the man directly above; unranked (10) faces
        // Order[9].
        if (!Champion) return Fighters[Order[Mathf.Clamp(Rank - 1, 0, Unranked - 1)]];
        if (Defenses == 0) return Fighters[Order[0]];
        // Defences 1, 2, 3, 4, 5 pick Order[1], [2], [3], [0], [1]; the last defender is stepped
        // over, wrapping within the top four.
        int i = Defenses % 4;
        if (Order[i] == LastDefender) i = (i + 1) % 4;
        return Fighters[Order[i]];
    }

    /// <summary>The purse for your next fight: growing with your rank, and as champion with each defence up to
    /// $15,000, scaled by the prize multiplier and rounded to the nearest 25.</summary>
    internal static int Purse(FighterDef f)
    {
        // A null multiplier counts as 1; a negative one clamps to 0, giving a zero purse.
        float mul = Mathf.Max(0f, FightCore.PrizeMultiplier?.Value ?? 1f);
        // Champion: $8,000 plus $1,000 per defence, capped from the seventh. Contender: Rank 10
        // gives 300 (exponent 0), Rank 1 gives 300 * 1.42^9, about 7,042, paid as 7,050.
        float raw = Champion ? Mathf.Min(15000f, 8000f + 1000f * Defenses)
                    : (300f * Mathf.Pow(1.42f, (Unranked - 1) - Mathf.Clamp(Rank - 1, 0, Unranked - 1)));
        return Mathf.RoundToInt(raw * mul / 25f) * 25;
    }
    /// <summary>A fifth of the purse, rounded to the nearest 5.</summary>
    internal static int ShowMoney(FighterDef f) => Mathf.RoundToInt(Purse(f) * 0.2f / 5f) * 5;

    internal static void RecordWin(FighterDef f, bool ko, int paid)
    {
        Wins++; if (ko) Kos++; Beaten[f.Index]++; Earned += paid;
        if (Champion) { Defenses++; LastDefender = f.Index; }
        else
        {
            // The floor keeps Rank from going below 0.
            Rank = Mathf.Max(0, Rank - 1);
            // Reaching 0 here is the title win; a defence is counted in the branch above instead.
            if (Rank == 0) { TitleWins++; Defenses = 0; LastDefender = -1; }   // brand-new champion: no defences yet
        }
    }

    internal static void RecordLoss(FighterDef f, int paid)
    {
        Losses++; LostTo[f.Index]++; Earned += paid;
        // A loss as a contender leaves rank and order unchanged.
        if (Champion)                                            // he takes the belt and the top of the order
        {
            int i = Array.IndexOf(Order, f.Index);
            // The fighters above the winner each move down one to free index 0; with the winner at
            // Order[2], Order[0] and [1] become [1] and [2]. A winner not found in Order (-1)
            // leaves the order untouched.
            for (int j = i; j > 0; j--) Order[j] = Order[j - 1];
            if (i >= 0) Order[0] = f.Index;
            Rank = 1; Defenses = 0;
        }
    }

    internal static void RecordDraw(FighterDef f, int paid)
    {
        Draws++; Earned += paid;
        // A drawn defence still counts toward Defenses and the rotation.
        if (Champion) { Defenses++; LastDefender = f.Index; }    // no new belt, no shake-up
    }

    /// <summary>
    /// The ladder as rows of rank, name, record, style and "is you", top first, with your line in place
    /// while you're signed up.
    /// </summary>
    internal static List<(string, string, string, string, bool)> Ladder()
    {
        var list = new List<(string, string, string, string, bool)>();
        var ranked = new List<FighterDef>(Unranked);
        foreach (var i in Order) ranked.Add(Fighters[i]);
        // Rank is clamped to 0..10 so your line always falls within the loop.
        int me = SignedUp ? Mathf.Clamp(Rank, 0, Unranked) : -1;                 // where the "YOU" line sits
        int pos = 0;                                    // rank slot
        // One pass more than there are fighters, so your line can also sit after the last one
        // (Rank 10).
        for (int i = 0; i <= ranked.Count; i++)
        {
            if (pos == me)
            {
                list.Add((RankLabel(pos), "You", Record, "", true));
                // Your line takes a rank label, so every fighter below you is labelled one place
                // lower.
                pos++;
            }
            if (i == ranked.Count) break;
            var f = ranked[i];
            // His shown record is his starting record plus your results against him: your losses
            // are his wins.
            int w = f.Wins + LostTo[f.Index], l = f.Losses + Beaten[f.Index];
            list.Add((RankLabel(pos), f.Name, $"{w}-{l}", f.StyleName, false));
            pos++;
        }
        // A board of ten, unless your line sits inside it.
        if (!SignedUp || me >= Unranked)
            while (list.Count > Unranked) list.RemoveAt(list.Count - 1);
        return list;
    }

    // The host saves through FybCommon; a guest keeps a local copy per host.
    internal static string Serialize()
    {
        // Fields by position: 0 version, 1 signed up, 2 rank, 3-10 counters, 11 Beaten, 12 LostTo,
        // 13 Order, 14 BeltOwed.
        var sb = new StringBuilder("v1");
        // Invariant culture, so the text reads back the same under any locale.
        void Add(object o) => sb.Append('|').Append(Convert.ToString(o, CultureInfo.InvariantCulture));
        Add(SignedUp ? 1 : 0);
        Add(Rank);
        Add(Wins); Add(Losses); Add(Draws); Add(Kos); Add(Defenses); Add(TitleWins); Add(Earned); Add(LastDefender);
        Add(string.Join(",", Beaten));
        Add(string.Join(",", LostTo));
        Add(string.Join(",", Order));
        Add(BeltOwed ? 1 : 0);                             // later fields go at the end so older records still load
        return sb.ToString();
    }

    internal static bool Deserialize(string s)
    {
        // Reset comes first so an empty, short or bad record leaves a fresh career.
        Reset();
        if (string.IsNullOrEmpty(s)) return false;
        try
        {
            var p = s.Split('|');
            // A field that doesn't parse as an integer reads as 0.
            int I(int n) => int.TryParse(p[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
            // At least 13 fields are needed, through LostTo; anything shorter or not "v1" is
            // rejected.
            if (p.Length < 13 || p[0] != "v1") return false;
            SignedUp = I(1) == 1;
            Rank = Mathf.Clamp(I(2), 0, Unranked);
            Wins = I(3); Losses = I(4); Draws = I(5); Kos = I(6); Defenses = I(7);
            TitleWins = I(8); Earned = I(9); LastDefender = I(10);
            Fill(Beaten, p[11]); Fill(LostTo, p[12]);
            if (p.Length > 13)                                    // records saved before the order toggle keep the default order
            {
                var o = new int[Unranked];
                Fill(o, p[13]);
                var seen = new bool[Unranked];
                bool ok = true;
                // The saved order is taken only if it holds each of 0..9 exactly once; otherwise
                // the default order from Reset stays.
                foreach (int v in o)
                    if (v < 0 || v >= Unranked || seen[v]) { ok = false; break; }
                    else seen[v] = true;
                if (ok) Array.Copy(o, Order, Unranked);
            }
            if (p.Length > 14) BeltOwed = I(14) == 1;
            // Not signed up always means unranked, whatever rank was stored.
            if (!SignedUp) Rank = Unranked;
            return true;
        }
        catch
        {
            Reset();
            return false;
        }

        static void Fill(int[] a, string csv)
        {
            // Entries missing from the list stay 0 from Reset; negative or unreadable ones become
            // 0; extra ones are ignored.
            var parts = (csv ?? "").Split(',');
            for (int i = 0; i < a.Length && i < parts.Length; i++)
                a[i] = int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? Math.Max(0, v) : 0;
        }
    }

    /// <summary>
    /// Where this guest's copy of the career lives on this PC: one file per host, named by the host's id.
    /// </summary>
    private static string GuestFile()
    {
        // Stays 0 with no lobby or if the lookup throws, which picks "unknown-host.txt".
        ulong host = 0;
        try { if (Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance != null && Shared.LobbyId() != 0UL) host = SteamMatchmaking.GetLobbyOwner(new CSteamID { m_SteamID = Shared.LobbyId() }).m_SteamID; } catch { }
        string dir = Path.Combine(MelonEnvironment.UserDataDirectory, "PrizeFighter", "CoopCareers");
        // Does nothing if the folder already exists.
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, (host != 0 ? host.ToString() : "unknown-host") + ".txt");
    }

    private static string GuestFileRead()
    {
        try { string p = GuestFile(); return File.Exists(p) ? File.ReadAllText(p) : null; } catch { return null; }
    }

    private static string _guestSaved;
    private static float _guestNext;

    /// <summary>Keeps a guest's local copy current, at most every 15 seconds unless forced; warns if it can't.</summary>
    internal static void GuestAutosave(bool force = false)
    {
        if (!FortifyApi.IsGuest || !FortifyApi.DataReady || (!force && Time.unscaledTime < _guestNext)) return;
        // The next slot is set before writing, so a failed write is retried no sooner than 15
        // seconds later.
        _guestNext = Time.unscaledTime + 15f;
        try
        {
            var now = Serialize();
            // Written only when the text differs from the last write or load.
            if (now != _guestSaved) { File.WriteAllText(GuestFile(), now); _guestSaved = now; }
        }
        catch (Exception e) { FightCore.Log?.Warning("Prize Fighter: couldn't keep your co-op career (" + e.Message + ")."); }
    }

    /// <summary>Loads the career from this save, or for a guest from the local copy.</summary>
    internal static void Load()
    {
        string data = null;
        try { data = FortifyApi.IsGuest ? GuestFileRead() : FortifyApi.GetData(SaveKey); } catch { }
        Deserialize(data);
        // Remembering the loaded text lets the first guest autosave skip an unchanged career.
        _guestSaved = data;
        FightCore.Log?.Msg(SignedUp ? $"Prize Fighter: your career - {RankName}, record {Record} ({Kos} KO), ${Earned:N0} in purses." : "Prize Fighter: no boxing career in this save yet.");
    }
    internal static void Save() { try { FortifyApi.SetData(SaveKey, Serialize()); } catch { } }


    private static FighterDef[] BuildRoster()
    {
        var roster = new[]
        {
            new FighterDef { Key = "cruz", First = "Dominic", Last = "Cruz", Nick = "The King", From = "Uptown", Style = Style.Champion,
                Wins = 31, Losses = 1, Kos = 24, Punches = 8.0f, Hit = 13f, Cooldown = 0.95f, Move = 0.80f, Block = 0.30f, Chin = 0.90f,
                Skin = new Color32(165, 115, 85, 255), Hair = "Avatar/Hair/closebuzzcut/CloseBuzzCut", HairColor = new Color(0.05f, 0.04f, 0.03f),
                Height = 1.06f, Weight = 0.75f, Trunks = new Color(0.85f, 0.65f, 0.12f), Gloves = new Color(0.8f, 0.6f, 0.1f), Shoes = new Color(0.9f, 0.9f, 0.88f),
                FacialHair = "Avatar/Layers/Face/FacialHair_Goatee",
                Line = "Nobody takes this belt from me. Nobody."},
            new FighterDef { Key = "mori", First = "Kenji", Last = "Mori", Nick = "Typhoon", From = "Downtown", Style = Style.Combo,
                Wins = 22, Losses = 3, Kos = 15, Punches = 6.5f, Hit = 10f, Cooldown = 0.85f, Move = 0.80f, Block = 0.25f, Chin = 0.80f,
                Skin = new Color32(225, 190, 155, 255), Hair = "Avatar/Hair/spiky/Spiky", HairColor = new Color(0.04f, 0.04f, 0.04f),
                Height = 0.98f, Weight = 0.50f, Trunks = new Color(0.92f, 0.92f, 0.92f), Gloves = new Color(0.8f, 0.1f, 0.1f),
                Line = "You hear that wind? That's me coming."},
            new FighterDef { Key = "orourke", First = "Sean", Last = "O'Rourke", Nick = "The Butcher", From = "the Docks", Style = Style.Pressure,
                Wins = 19, Losses = 4, Kos = 16, Punches = 6.5f, Hit = 12f, Cooldown = 1.00f, Move = 0.75f, Block = 0.15f, Chin = 0.75f,
                Skin = new Color32(235, 200, 175, 255), Hair = "Avatar/Hair/receding/Receding", HairColor = new Color(0.6f, 0.25f, 0.08f),
                Height = 1.05f, Weight = 0.85f, Trunks = new Color(0.10f, 0.45f, 0.18f), Gloves = new Color(0.12f, 0.50f, 0.20f),
                ChestLayer = "Avatar/Layers/Top/ChestHair1", FacialHair = "Avatar/Layers/Face/FacialHair_Stubble",
                Line = "I'm gonna walk through you like a wet paper bag."},
            new FighterDef { Key = "brooks", First = "Jamal", Last = "Brooks", Nick = "Showtime", From = "Northtown", Style = Style.Counter,
                Wins = 17, Losses = 3, Kos = 9, Punches = 5.5f, Hit = 10f, Cooldown = 1.20f, Move = 0.75f, Block = 0.30f, Chin = 0.65f,
                Skin = new Color32(95, 65, 48, 255), Hair = "Avatar/Hair/tony/Tony", HairColor = new Color(0.03f, 0.03f, 0.03f),
                Height = 1.02f, Weight = 0.55f, Trunks = new Color(0.45f, 0.15f, 0.60f), Gloves = new Color(0.5f, 0.18f, 0.65f),
                Line = "Go on, throw something. I dare you."},
            new FighterDef { Key = "petrov", First = "Viktor", Last = "Petrov", Nick = "Iron Wall", From = "out of town", Style = Style.Wall,
                Wins = 21, Losses = 6, Kos = 11, Punches = 6.5f, Hit = 9f, Cooldown = 1.50f, Move = 0.50f, Block = 0.40f, Chin = 0.75f,
                Skin = new Color32(230, 205, 185, 255), Hair = "Avatar/Hair/buzzcut/BuzzCut", HairColor = new Color(0.75f, 0.65f, 0.4f),
                Height = 1.10f, Weight = 0.90f, Trunks = new Color(0.35f, 0.36f, 0.40f), Gloves = new Color(0.06f, 0.06f, 0.07f),
                Line = "Hit me as much as you like. I'll still be here."},
            new FighterDef { Key = "hale", First = "Marcus", Last = "Hale", Nick = "The Hammer", From = "Suburbia", Style = Style.Puncher,
                Wins = 15, Losses = 5, Kos = 13, Punches = 5.0f, Hit = 13f, Cooldown = 1.60f, Move = 0.55f, Block = 0.10f, Chin = 0.60f,
                Skin = new Color32(140, 95, 70, 255), Hair = "Avatar/Hair/balding/Balding", HairColor = new Color(0.08f, 0.06f, 0.05f),
                Height = 1.03f, Weight = 0.80f, Trunks = new Color(0.90f, 0.42f, 0.08f), Gloves = new Color(0.9f, 0.45f, 0.1f),
                ChestLayer = "Avatar/Layers/Top/UpperBodyTattoos",
                Line = "One punch. That's all it takes."},
            new FighterDef { Key = "reyes", First = "Danny", Last = "Reyes", Nick = "Quicksilver", From = "Westville", Style = Style.Speedster,
                Wins = 12, Losses = 4, Kos = 5, Punches = 4.0f, Hit = 6f, Cooldown = 0.90f, Move = 0.85f, Block = 0.15f, Chin = 0.50f,
                Skin = new Color32(190, 140, 105, 255), Hair = "Avatar/Hair/mohawk/Mohawk", HairColor = new Color(0.05f, 0.04f, 0.04f),
                Height = 0.96f, Weight = 0.40f, Trunks = new Color(0.10f, 0.60f, 0.60f), Gloves = new Color(0.85f, 0.86f, 0.88f),
                Line = "Catch me if you can, slowpoke."},
            new FighterDef { Key = "mason", First = "Earl", Last = "Mason", Nick = "Big Earl", From = "Westville", Style = Style.Brawler,
                Wins = 10, Losses = 7, Kos = 8, Punches = 5.0f, Hit = 11f, Cooldown = 1.90f, Move = 0.45f, Block = 0.05f, Chin = 0.60f,
                Skin = new Color32(120, 82, 60, 255), Hair = "Avatar/Hair/closebuzzcut/CloseBuzzCut", HairColor = new Color(0.04f, 0.03f, 0.03f),
                Height = 1.08f, Weight = 1.00f, Trunks = new Color(0.40f, 0.24f, 0.12f), Gloves = new Color(0.5f, 0.15f, 0.1f),
                FacialHair = "Avatar/Layers/Face/FacialHair_Goatee",
                Line = "Big Earl don't dance. Big Earl hits."},
            new FighterDef { Key = "kowalski", First = "Tommy", Last = "Kowalski", Nick = "Two Jabs", From = "the Docks", Style = Style.Jabber,
                Wins = 8, Losses = 6, Kos = 3, Punches = 3.5f, Hit = 5f, Cooldown = 1.00f, Move = 0.65f, Block = 0.10f, Chin = 0.45f,
                Skin = new Color32(225, 185, 160, 255), Hair = "Avatar/Hair/midfringe/MidFringe", HairColor = new Color(0.3f, 0.2f, 0.12f),
                Height = 1.00f, Weight = 0.50f, Trunks = new Color(0.10f, 0.25f, 0.70f), Gloves = new Color(0.12f, 0.30f, 0.75f),
                Line = "Jab, jab. That's the whole plan. It works."},
            new FighterDef { Key = "dunn", First = "Ray", Last = "Dunn", Nick = "Rusty", From = "Northtown", Style = Style.Journeyman,
                Wins = 6, Losses = 14, Kos = 2, Punches = 3.0f, Hit = 6f, Cooldown = 1.70f, Move = 0.55f, Block = 0.05f, Chin = 0.35f,
                Skin = new Color32(210, 170, 140, 255), Hair = "Avatar/Hair/peaked/Peaked", HairColor = new Color(0.55f, 0.35f, 0.25f),
                Height = 0.99f, Weight = 0.65f, Trunks = new Color(0.55f, 0.15f, 0.12f), Gloves = new Color(0.6f, 0.16f, 0.13f),
                FacialHair = "Avatar/Layers/Face/FacialHair_Stubble",
                Line = "Go easy on me, kid. I've got a shift in the morning."},
        };
        // Index is the array position used by Beaten, LostTo, Order and each boxer's Slot, so
        // entry order must match the slots 0..9.
        for (int i = 0; i < roster.Length; i++) roster[i].Index = i;
        return roster;
    }

    /// <summary>
    /// Built once when the class is first used; the ladder arrays assume exactly ten entries.
    /// </summary>
    internal static readonly FighterDef[] Fighters = BuildRoster();
}
