/*
 * Sets the career's static state directly, calls one Career method and checks the fields it
 * leaves, with no fight played. The constructor starts a new game before each test. Next and Purse
 * write rank, defences and last defender before asking, so each assertion depends only on the
 * arguments passed.
 */
using PrizeFighterMod;
using Xunit;

namespace PrizeFighter.Tests;

/// <summary>The career's rules: who you fight, what you're paid, what a result does, the board, the record.</summary>
public class CareerTests
{
    public CareerTests() => Play.NewGame();

    private static int Next(int rank, int defences = 0, int last = -1)
    {
        (Career.Rank, Career.Defenses, Career.LastDefender) = (rank, defences, last);
        return Career.NextOpponent().Index;
    }

    private static int Purse(int rank, int defences = 0)
    {
        (Career.Rank, Career.Defenses) = (rank, defences);
        return Career.Purse(Career.Fighters[0]);
    }

    [Fact]
    public void NextOpponent_TheManAbove_ThenTheTopFourInTurnSkippingTheLastDefender()
    {
        Career.SignedUp = true;
        // Order holds fighter indices by standing, so with this order a rank-10 player gets
        // Order[9] = 5 and rank 3 gets Order[2] = 7.
        Array.Copy(new[] { 4, 0, 7, 1, 9, 2, 8, 3, 6, 5 }, Career.Order, 10);
        Assert.Equal(5, Next(10));
        Assert.Equal(7, Next(3));
        // As champion with d defences, the opponent is Order[d % 4], so d = 0 to 5 gives 4, 0, 7,
        // 1, 4, 0.
        Assert.Equal(4, Next(0));
        Assert.Equal(new[] { 0, 7, 1, 4, 0 }, Enumerable.Range(1, 5).Select(d => Next(0, d)));
        // When that man was the last defender, the next one is taken: d = 2 would give 7, so 1; d
        // = 3 would give 1, so 4.
        Assert.Equal(1, Next(0, 2, last: 7));
        Assert.Equal(4, Next(0, 3, last: 1));
    }

    [Fact]
    public void Purse_GrowsWithRank_CappedForTheChampion_ScaledAndRoundedTo25()
    {
        Assert.Equal(new[] { 300, 425, 1725, 7050 }, new[] { 10, 9, 5, 1 }.Select(r => Purse(r)));
        Assert.Equal(new[] { 8000, 11000, 15000, 15000 }, new[] { 0, 3, 7, 9 }.Select(d => Purse(0, d)));
        Purse(1);
        // 1410 is a fifth of the 7050 rank-1 purse.
        Assert.Equal(1410, Career.ShowMoney(Career.Fighters[0]));
        try
        {
            FightCore.PrizeMultiplier.Value = 1.5f;
            // 425 × 1.5 = 637.5 comes back as 650.
            Assert.Equal(650, Purse(9));
            FightCore.PrizeMultiplier.Value = -1f;
            Assert.Equal(0, Purse(1));
        }
        finally { FightCore.PrizeMultiplier.Value = 1f; }
    }

    [Fact]
    public void Results_WinsClimbAndCrown_DefencesCount_ALossAsChampionHandsOverTheTop()
    {
        var f = Career.Fighters;
        (Career.SignedUp, Career.Rank) = (true, 2);
        Career.RecordLoss(f[1], 60);
        Assert.Equal((2, 0, 1), (Career.Rank, Career.Order[0], Career.LostTo[1]));
        Career.RecordWin(f[1], false, 300);
        Career.RecordWin(f[0], true, 400);
        // Earned sums the three purses: 60 + 300 + 400 = 760.
        Assert.Equal((0, 1, 0, -1, 2, 1, 760), (Career.Rank, Career.TitleWins, Career.Defenses, Career.LastDefender, Career.Wins, Career.Kos, Career.Earned));
        Career.RecordWin(f[1], false, 0);
        Career.RecordDraw(f[3], 0);
        // The draw as champion also counts as a defence, so defences is 2 and the drawn man is the
        // last defender.
        Assert.Equal((0, 2, 3, 1), (Career.Rank, Career.Defenses, Career.LastDefender, Career.Draws));
        Career.RecordLoss(f[2], 0);
        Assert.Equal((1, 0), (Career.Rank, Career.Defenses));
        // The man who beat the champion goes to the top, and the rest keep their order behind him.
        Assert.Equal(new[] { 2, 0, 1, 3 }, Career.Order.Take(4));
    }

    [Fact]
    public void Ladder_TenFighters_WithYourLineInPlaceWhileRanked()
    {
        var rows = Career.Ladder();
        Assert.Equal(("Champion", Career.Fighters[0].Name, "31-1"), (rows[0].Item1, rows[0].Item2, rows[0].Item3));
        Career.SignedUp = true;
        rows = Career.Ladder();
        Assert.Equal(10, rows.Count);
        // Signed up but still unranked, your line is left out.
        Assert.DoesNotContain(rows, r => r.Item5);

        (Career.Rank, Career.Wins, Career.LostTo[2], Career.Beaten[3]) = (3, 7, 2, 1);
        rows = Career.Ladder();
        // Ranked third, your own line goes in at index 3 and pushes the rest down one, making 11
        // rows.
        Assert.Equal(11, rows.Count);
        Assert.Equal(("#3", "You", "7-0", true), (rows[3].Item1, rows[3].Item2, rows[3].Item3, rows[3].Item5));
        Assert.Equal(("#2", "21-4"), (rows[2].Item1, rows[2].Item3));
        Assert.Equal(("#4", Career.Fighters[3].Name, "17-4"), (rows[4].Item1, rows[4].Item2, rows[4].Item3));
        Assert.Equal(("Unranked", Career.Fighters[9].Name), (rows[10].Item1, rows[10].Item2));
    }

    [Fact]
    public void Deserialize_ReadsBackOldRecords_IgnoresABadOrder_GarbageIsAFreshCareer()
    {
        (Career.SignedUp, Career.Rank, Career.Wins, Career.Losses, Career.Draws, Career.Kos) = (true, 4, 9, 2, 1, 5);
        (Career.Defenses, Career.TitleWins, Career.Earned, Career.LastDefender, Career.BeltOwed) = (3, 1, 12345, 7, true);
        (Career.Beaten[2], Career.LostTo[5]) = (3, 4);
        Array.Copy(new[] { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 }, Career.Order, 10);
        var saved = Career.Serialize();
        Career.Reset();
        Assert.True(Career.Deserialize(saved));
        Assert.Equal(saved, Career.Serialize());

        var p = saved.Split('|');
        // With only the first 13 fields, the rest read back as defaults: belt not owed and
        // Order[0] = 0.
        Assert.True(Career.Deserialize(string.Join("|", p.Take(13))));
        Assert.Equal((4, 12345, 4, false, 0), (Career.Rank, Career.Earned, Career.LostTo[5], Career.BeltOwed, Career.Order[0]));
        p[13] = "1,1,2,3,4,5,6,7,8,9";
        Assert.True(Career.Deserialize(string.Join("|", p)));
        // A duplicate in the order makes it ignored, leaving 0 first and 9 last, while the other
        // fields still load.
        Assert.Equal((true, 0, 9), (Career.BeltOwed, Career.Order[0], Career.Order[9]));
        p[1] = "0";
        Career.Deserialize(string.Join("|", p));
        Assert.Equal(10, Career.Rank);

        // Empty, too short, a changed two-character prefix and free text all fail and leave a
        // fresh career.
        foreach (var bad in new[] { "", "v1|1|3", "v2" + saved[2..], "not a career at all" })
        {
            Assert.False(Career.Deserialize(bad));
            Assert.Equal((false, 10, 0, 0), (Career.SignedUp, Career.Rank, Career.Wins, Career.Beaten[2]));
        }
    }
}
