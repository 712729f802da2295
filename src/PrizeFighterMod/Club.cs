/*
 * Runs the boxing club's interactive layer. Each Update clears the hint and rebuilds it from the
 * local player's horizontal distance to the desk, board, belt and ring, and whether the player is
 * facing them; a key press at the desk or board opens one shared menu. Draw renders a timed speech
 * banner and, while MenuOpen, a panel whose left column shows career stats and whose right pane is
 * the rankings, sign-up or next-fight view, chosen by _rankings and Career.SignedUp. Sign-up and
 * the belt button change Career and save it. Cash flows through Money, TakeCash and Pay, which
 * catch exceptions instead of throwing.
 */
using System;
using UnityEngine;
using Il2CppScheduleOne.PlayerScripts;
using PrivonorCommon = FybCommon;

namespace PrizeFighterMod;

/// <summary>The club: the ring, the promoter, and the menus.</summary>
internal static class Club
{
    /// <summary>
    /// OpenMenu and CloseMenu use this flag as their guard, so each external open is matched by at
    /// most one close; only those two methods and Reset change it.
    /// </summary>
    public static bool MenuOpen { get; private set; }
    /// <summary>
    /// Recomputed every Update, so it is null while the player is outside, busy, in a bout or in
    /// the menu, or near no interactive spot.
    /// </summary>
    public static string? Hint => _hint;

    /// <summary>What turns the place into a boxing club when you step inside:
    /// the promoter at the desk and the ref by the ring.</summary>
    public static void Open()
    {
        if (Roster.Promoter != null) Roster.Place(Roster.Promoter, Arena.PromoterSpot, 0f, true);
        if (Roster.Ref != null) Roster.Place(Roster.Ref, Arena.RefStart, 0f, true);
        Arena.SetMood(0.16f);
    }

    /// <summary>Closing the mod while you're inside shouldn't strand a fighter's
    /// gloves on your hands or leave the menu open.</summary>
    public static void Close()
    {
        Bout.Abort(null);
        CloseMenu();
        Roster.HideAll();
        Gloves.RemoveFromPlayer();
    }

    /// <summary>Back on the menu - drop the stale menu state and text.</summary>
    public static void Reset()
    {
        if (MenuOpen)
        {
            // A failure while closing the menu is ignored so the fields below are still cleared.
            try { CloseMenu(); } catch { }
        }
        MenuOpen = false;
        _rankings = false;
        _say = null;
        _hint = null;
        // A zero deadline makes Draw's time check hide any banner that was pending.
        _sayUntil = 0f;
    }

    /// <summary>A greeting when you walk in, so the place doesn't feel dead.</summary>
    public static void Welcome()
    {
        // Greetings are checked in priority order: not yet licensed, then champion, then the next
        // opponent's Short name. They stay up for 6, 4 and 5 seconds.
        if (!Career.SignedUp)
        {
            Say("Sal Moretti: \"Welcome to the Iron Bell, kid. Come see me at the desk if you want to fight.\"", 6f);
        }
        else if (Career.Champion)
        {
            Say("The crowd spots the champ walking in.", 4f);
        }
        else
        {
            Say($"Sal Moretti: \"Back for more? {Career.NextOpponent().Short} is waiting.\"", 5f);
        }
    }

    /// <summary>
    /// A new line replaces the current one and restarts its timer. Unscaled time keeps pausing or
    /// slow motion from stretching it: at unscaledTime 100 with 5 seconds it shows until 105.
    /// </summary>
    public static void Say(string text, float seconds)
    {
        _say = text;
        _sayUntil = Time.unscaledTime + seconds;
    }

    public static void Update()
    {
        // Cleared before the early returns below, so a prompt from an earlier frame never lingers.
        _hint = null;
        if (!Entrance.Inside || Entrance.Busy || Bout.Active) return;
        Player? p = Player.Local;
        if (p == null) return;

        Vector3 pos = p.transform.position;
        // With the menu open, no prompt is shown and no key is read, so the use key can't reopen
        // the menu or trigger another spot.
        if (MenuOpen)
        {
            return;
        }

        var key = PrivonorCommon.FortifyApi.UseKey;
        // Spots are tested in order (desk, board, belt, ring) and each branch returns, so where
        // areas overlap the earlier spot wins. Flat ignores height.
        if (Flat(pos, Arena.DeskFront) < 2.2f && Entrance.Facing(p, Arena.PromoterSpot + Vector3.up * 1.4f, 0.45f))
        {
            // Signing up and booking fights only happen on the host.
            if (PrivonorCommon.FortifyApi.IsGuest)
            {
                _hint = "Sal Moretti: only the host can sign up and book fights in co-op (come and watch!)";
                return;
            }
            _hint = Career.SignedUp
                ? $"[{key}] Talk to Sal (book your next fight)"
                : $"[{key}] Talk to Sal (sign up to fight)";
            // The key is read only after its prompt is set, so it acts only where that prompt is
            // showing.
            if (PrivonorCommon.FortifyApi.KeyDown(key)) OpenMenu(false);
            return;
        }
        if (Flat(pos, Arena.BoardSpot) < 2.6f && Entrance.Facing(p, Arena.BoardSpot, 0.5f))
        {
            _hint = $"[{key}] Rankings";
            if (PrivonorCommon.FortifyApi.KeyDown(key)) OpenMenu(true);
            return;
        }
        if (Flat(pos, Arena.BeltSpot) < 2.2f && Entrance.Facing(p, Arena.BeltSpot, 0.5f))
        {
            // The champion is "you" when the player holds the title; otherwise it is the name at
            // slot 0, with the fixed name used when AtSlot(0) is null.
            _hint = "The Iron Bell championship belt. Held by " + (Career.Champion ? "you" : Career.AtSlot(0)?.Name ?? "Dominic \"The King\" Cruz") + ".";
            return;
        }
        // The ring gives information only and has no key action.
        if (Arena.InRing(pos))
        {
            _hint = Career.SignedUp ? "Sal books your fights at the desk by the door." : "Sign up with Sal at the desk by the door to fight here.";
        }
    }

    /// <summary>
    /// Copies of the vectors are flattened, so the caller's values stay unchanged and only
    /// horizontal distance counts: (0,0,0) and (3,5,4) are 5 apart.
    /// </summary>
    private static float Flat(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    public static void OpenMenu(bool rankings)
    {
        // Ignored while a menu is already open. _rankings picks the right-hand pane for the first
        // draw.
        if (MenuOpen) return;
        MenuOpen = true;
        _rankings = rankings;
        PrivonorCommon.FortifyApi.OpenMenu("pf_menu");
    }

    public static void CloseMenu()
    {
        if (!MenuOpen) return;
        MenuOpen = false;
        PrivonorCommon.FortifyApi.CloseMenu("pf_menu");
    }

    public static void MenuKeys()
    {
        if (!MenuOpen) return;
        // Escape or leaving the club closes the menu, even without pressing the Close button.
        if (PrivonorCommon.FortifyApi.KeyDown(KeyCode.Escape) || !Entrance.Inside) CloseMenu();
    }

    public static void Draw()
    {
        // The banner is hidden while the menu is open, but its deadline keeps running, so a short
        // line can expire behind the menu.
        if (!string.IsNullOrEmpty(_say) && Time.unscaledTime < _sayUntil && !MenuOpen)
        {
            var a = new Rect(Screen.width * 0.5f - 460f, Screen.height * 0.80f, 920f, 40f);
            PrivonorCommon.FortifyApi.UiFill(a, new Color(0f, 0f, 0f, 0.6f));
            PrivonorCommon.FortifyApi.UiText(a, _say!, 17, Color.white, TextAnchor.MiddleCenter, true);
        }
        if (!MenuOpen) return;

        const float w = 760f, h = 520f;
        // Centres the panel: at 1920x1080, mx = (1920-760)/2 = 580 and my = (1080-520)/2 = 280.
        var mx = (Screen.width - w) / 2f;
        var my = (Screen.height - h) / 2f;
        var r = new Rect(mx, my, w, h);
        PrivonorCommon.FortifyApi.UiFill(r, new Color(0.06f, 0.06f, 0.08f, 0.96f));
        PrivonorCommon.FortifyApi.UiFrame(r, Gold, 2f);
        PrivonorCommon.FortifyApi.UiText(new Rect(mx, my + 12f, w, 40f), "IRON BELL BOXING", 30, Gold, TextAnchor.MiddleCenter, true);
        PrivonorCommon.FortifyApi.UiText(new Rect(mx, my + 50f, w, 22f), "Sal Moretti, promoter - Westville community center", 14, Dim, TextAnchor.MiddleCenter, false);

        var left = new Rect(mx + 24f, my + 90f, 220f, h - 160f);
        PrivonorCommon.FortifyApi.UiFill(left, new Color(1f, 1f, 1f, 0.04f));
        var y = left.y + 10f;
        // The local function captures y and advances it by 26 per row, so rows stack in call order
        // and skipped optional rows leave no gap.
        void Line(string a, string b)
        {
            PrivonorCommon.FortifyApi.UiText(new Rect(left.x + 12f, y, 110f, 22f), a, 14, Dim, TextAnchor.MiddleLeft, false);
            PrivonorCommon.FortifyApi.UiText(new Rect(left.x + 100f, y, 110f, 22f), b, 15, Color.white, TextAnchor.MiddleRight, true);
            y += 26f;
        }
        PrivonorCommon.FortifyApi.UiText(new Rect(left.x + 12f, y, 200f, 24f), "YOUR CAREER", 15, Gold, TextAnchor.MiddleLeft, true);
        y += 32f;
        if (!Career.SignedUp)
        {
            PrivonorCommon.FortifyApi.UiText(new Rect(left.x + 12f, y, left.width - 24f, 80f), "No license yet. Sign up to get on the ladder.", 14, Dim, TextAnchor.UpperLeft, false);
        }
        else
        {
            Line("Rank", Career.RankName);
            Line("Record", Career.Record);
            Line("Knockouts", Career.Kos.ToString());
            if (Career.TitleWins > 0) Line("Title wins", Career.TitleWins.ToString());
            if (Career.Champion) Line("Defences", Career.Defenses.ToString());
            Line("Purses", "$" + Career.Earned.ToString("N0"));
            if (Career.BeltOwed)
            {
                y += 8f;
                // BeltOwed is cleared and saved only when Belt.Give succeeds. Otherwise the flag
                // stays set, so the button is drawn again on the next frame.
                if (PrivonorCommon.FortifyApi.UiButton(new Rect(left.x + 12f, y, left.width - 24f, 36f), "Collect your belt", true, false, 17))
                {
                    if (Belt.Give())
                    {
                        Career.BeltOwed = false;
                        Career.Save();
                        Say("Sal Moretti: \"There she is. Don't you dare pawn it.\"", 5f);
                    }
                    else PrivonorCommon.FortifyApi.Notify("Iron Bell Boxing", "Your pockets are still full. Make some room for the belt.");
                }
            }
        }

        var right = new Rect(mx + 264f, my + 90f, w - 288f, h - 160f);
        // The rankings view takes precedence, whether or not the player is signed up.
        if (_rankings) DrawRankings(right);
        else if (!Career.SignedUp) DrawSignUp(right);
        else DrawNextFight(right);

        var buttonsY = r.yMax - 56f;
        if (PrivonorCommon.FortifyApi.UiButton(new Rect(r.x + 24f, buttonsY, 160f, 38f), _rankings ? "Back" : "Rankings", true, false, 17))
        {
            // Toggles between the rankings and the player's main pane; the label reads Back while
            // the rankings are showing.
            _rankings = !_rankings;
        }
        if (PrivonorCommon.FortifyApi.UiButton(new Rect(r.xMax - 184f, buttonsY, 160f, 38f), "Close", true, false, 17))
        {
            CloseMenu();
        }
    }

    private static void DrawSignUp(Rect r)
    {
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y, r.width, 26f), "GET IN THE RING", 18, Gold, TextAnchor.MiddleLeft, true);
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 34f, r.width, 150f),
            "\"Everybody starts unranked, kid. You fight the man above you on the ladder, you beat him, you take his spot. Ten rungs, then Dominic Cruz and the belt. Purses get bigger every step up, and you get paid to show up even when you lose.\"\n\n" +
            "Fights are three rounds (five for the title). Hold the left mouse button to load a punch and let go to throw it. " +
            "Hold the right mouse button to keep your guard up.",
            15, Color.white, TextAnchor.UpperLeft, false);
        var cash = Money();
        // The sign-up button is drawn disabled below the fee, and TakeCash checks the balance
        // again on the click.
        var ok = cash >= Career.LicenseFee;
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 200f, r.width, 24f), $"Boxing license: ${Career.LicenseFee}  (you have ${cash:N0} cash)", 15, ok ? Color.white : new Color(1f, 0.5f, 0.4f), TextAnchor.MiddleLeft, false);
        if (PrivonorCommon.FortifyApi.UiButton(new Rect(r.x, r.y + 236f, 260f, 44f), $"Sign up (${Career.LicenseFee})", ok, false, 17))
        {
            if (TakeCash(Career.LicenseFee))
            {
                Career.SignedUp = true;
                // Rank is set before saving and before NextOpponent is read, so the notice names
                // the first opponent from the unranked rung.
                Career.Rank = Career.Unranked;
                Career.Save();
                PrivonorCommon.FortifyApi.Notify("Iron Bell Boxing", "You're licensed. First up: " + Career.NextOpponent().Name + ".");
                FightCore.Log?.Msg("Prize Fighter: signed up as an unranked fighter.");
            }
        }
    }

    private static void DrawNextFight(Rect r)
    {
        var opp = Career.NextOpponent();
        // Every fight while champion is a title defence. The heading counts from Defenses+1, so
        // two earlier defences show "#3".
        var title = Career.Champion || Career.NextIsTitleFight;
        var head = Career.Champion ? $"TITLE DEFENCE #{Career.Defenses + 1}" : (title ? "TITLE FIGHT" : "NEXT FIGHT");
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y, r.width, 26f), head, 18, Gold, TextAnchor.MiddleLeft, true);
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 32f, r.width, 30f), opp.Name, 22, Color.white, TextAnchor.MiddleLeft, true);
        var slot = Career.SlotOf(opp);
        // The shown record adds the results against the player to the opponent's base record: a
        // base of 8-3, one loss to the player and two wins over the player shows 10-4.
        var hisWins = opp.Wins + Career.LostTo[opp.Index];
        var hisLosses = opp.Losses + Career.Beaten[opp.Index];
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 64f, r.width, 22f), $"{Career.RankLabel(slot)}  -  {opp.StyleName}  -  {hisWins}-{hisLosses} ({opp.Kos} KO)  -  from {opp.From}", 14, Dim, TextAnchor.MiddleLeft, false);
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 94f, r.width, 44f), "Sal: \"" + opp.Tip + "\"", 15, Color.white, TextAnchor.UpperLeft, false);

        var purse = Career.Purse(opp);
        var show = Career.ShowMoney(opp);
        // Round count comes from the configured title or standard value, matching the title flag
        // above.
        var rounds = title ? FightCore.TitleRounds.Value : FightCore.Rounds.Value;
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 150f, r.width, 24f), $"Purse: ${purse:N0} to the winner (+20% for a knockout), ${show:N0} to the loser", 15, new Color(0.6f, 1f, 0.6f), TextAnchor.MiddleLeft, false);
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 176f, r.width, 24f), $"{rounds} rounds of {FightCore.RoundSeconds.Value:0} seconds", 14, Dim, TextAnchor.MiddleLeft, false);
        if (Career.Beaten[opp.Index] > 0 || Career.LostTo[opp.Index] > 0)
        {
            PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 200f, r.width, 22f), $"You and him: {Career.Beaten[opp.Index]} win(s), {Career.LostTo[opp.Index]} loss(es)", 14, Dim, TextAnchor.MiddleLeft, false);
        }
        // A null result means the bout can start. Any other string is shown as the reason and
        // disables Fight now.
        var why = Bout.CantStart();
        if (why != null) PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y + 236f, r.width, 22f), why, 14, new Color(1f, 0.55f, 0.45f), TextAnchor.MiddleLeft, false);
        if (PrivonorCommon.FortifyApi.UiButton(new Rect(r.x, r.y + 262f, 260f, 46f), "Fight now", why == null, false, 19))
        {
            // The menu is closed before Bout.Start, so it is not left open once the bout begins.
            CloseMenu();
            Bout.Start(opp);
        }
    }

    private static void DrawRankings(Rect r)
    {
        PrivonorCommon.FortifyApi.UiText(new Rect(r.x, r.y, r.width, 26f), "RANKINGS", 18, Gold, TextAnchor.MiddleLeft, true);
        var ladder = Career.Ladder();
        var y = r.y + 34f;
        // Each ladder row supplies the rank label, name and record, plus Item5 to mark the
        // player's row with a highlight and bold name. The "Champion" label is drawn in gold.
        foreach (var row in ladder)
        {
            var rank = row.Item1;
            var name = row.Item2;
            var record = row.Item3;
            var me = row.Item5;
            var line = new Rect(r.x, y, r.width, 27f);
            if (me) PrivonorCommon.FortifyApi.UiFill(line, new Color(0.95f, 0.78f, 0.35f, 0.22f));
            PrivonorCommon.FortifyApi.UiText(new Rect(line.x + 6f, line.y, 90f, line.height), rank, 14, rank == "Champion" ? Gold : Dim, TextAnchor.MiddleLeft, true);
            PrivonorCommon.FortifyApi.UiText(new Rect(line.x + 96f, line.y, 250f, line.height), name, 15, Color.white, TextAnchor.MiddleLeft, me);
            PrivonorCommon.FortifyApi.UiText(new Rect(line.x + 330f, line.y, 70f, line.height), record, 14, Dim, TextAnchor.MiddleRight, false);
            y += 29f;
        }
        if (!Career.SignedUp)
        {
            PrivonorCommon.FortifyApi.UiText(new Rect(r.x, y + 6f, r.width, 22f), "Sign up with Sal to get on the ladder.", 14, Dim, TextAnchor.MiddleLeft, false);
        }
    }

    private static readonly Color Gold = new(0.95f, 0.78f, 0.35f);
    private static readonly Color Dim = new(0.75f, 0.75f, 0.78f);
    private static bool _rankings;
    private static string? _hint;
    private static string? _say;
    private static float _sayUntil;

    public static float Money()
    {
        // Any exception reads as zero cash, which disables sign-up and makes TakeCash refuse.
        try { return S1API.Money.Money.GetCashBalance(); } catch { return 0f; }
    }

    public static bool TakeCash(int amount)
    {
        // The balance is checked before deducting, so a fee is never taken from a balance smaller
        // than the amount.
        if (Money() < amount) return false;
        // The amount is negated to deduct it. On an exception the fee is logged and reported as
        // not taken.
        try { S1API.Money.Money.ChangeCashBalance(-amount, true, true); return true; }
        catch (Exception e)
        {
            FightCore.Log?.Warning("Prize Fighter: couldn't take the fee (" + e.Message + ").");
            return false;
        }
    }

    public static void Pay(int amount, string what)
    {
        // Zero and negative amounts are ignored, so Pay can only add cash, never deduct it.
        if (amount <= 0) return;
        try { S1API.Money.Money.ChangeCashBalance(amount, true, true); }
        catch (Exception e)
        {
            FightCore.Log?.Warning($"Prize Fighter: couldn't pay the {what} ({e.Message}).");
        }
    }
}
