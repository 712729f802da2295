/*
 * Each test builds a bout with Fight, which signs the player up, sets the round count and length,
 * zeroes Dunn's block and starts the fight. It then drives the fight with scripted input and waits
 * through Play.Run, and checks health, Bout and Career state and the printed lines. Floor and
 * HeWillRise force a knockdown and remove chance from his getting up, and Mash supplies the button
 * presses that lift you. Dunn's FighterDef and the round settings are shared static state, so each
 * test snapshots what it changes and Dispose puts it back.
 */
using System.Reflection;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using PrizeFighterMod;
using Xunit;
using NativeNpc = Il2CppScheduleOne.NPCs.NPC;

namespace PrizeFighter.Tests;

/// <summary>
/// The bout's rules, played through the game's own damage calls against Rusty Dunn (the first opponent),
/// whose own punches are made harmless so only the test's hits count.
/// </summary>
public class BoutTests : IDisposable
{
    private static readonly FighterDef Dunn = Career.Fighters[9];
    /// <summary>
    /// Taken when xUnit builds the instance for a test, so each test restores exactly the Chin and
    /// Block it started with.
    /// </summary>
    private readonly (float Chin, float Block) _was = (Dunn.Chin, Dunn.Block);

    public void Dispose()
    {
        (Dunn.Chin, Dunn.Block) = _was;
        // Back to 3 rounds of 90 seconds, whatever the test set.
        FightCore.Rounds.Value = 3;
        FightCore.RoundSeconds.Value = 90f;
    }

    private static PlayerHealth Me => Player.Local.Health;

    /// <summary>Signed up and a second into round one; he has 120 health and never blocks.</summary>
    private static NativeNpc Fight(int rounds = 3, float seconds = 300f)
    {
        Play.SignedUp();
        (FightCore.Rounds.Value, FightCore.RoundSeconds.Value, Dunn.Block) = (rounds, seconds, 0f);
        Play.FightNow();
        var him = Roster.Native(Roster.Fighter(Dunn.Index));
        him.Behaviour.CombatBehaviour.VirtualPunchWeapon.Damage = 0f;
        return him;
    }

    /// <summary>
    /// One point more than his current health puts him down from any health; the 0.1 s wait lets
    /// the knockdown take effect before the test goes on.
    /// </summary>
    private static void Floor(NativeNpc him) { him.Health.TakeDamage(him.Health.Health + 1f, false); Play.Run("wait 0.1"); }

    // Where the chance of his getting up would decide it, he does.
    private static void HeWillRise() =>
        typeof(Bout).GetField("_oppGetsUp", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, true);

    /// <summary>
    /// Each press is followed by 0.03 s, so 15 presses take at least 0.45 s of game time.
    /// </summary>
    private static void Mash(int presses) { for (int i = 0; i < presses; i++) Play.Run("press Space", "wait 0.03"); }

    [Fact]
    public void HitsOnYou_NormalWithNoFight_GuardedAt35_RefusedBetweenRounds_AKillingOneFloorsYou()
    {
        Play.NewGame();
        Me.TakeDamage(10f);
        Assert.Equal(90f, Me.CurrentHealth);

        Fight(rounds: 2, seconds: 20f);
        Me.TakeDamage(10f);
        Assert.Equal(90f, Me.CurrentHealth);
        Play.Run("hold Mouse1", "wait 0.1");
        Me.TakeDamage(20f);
        Play.Run("release Mouse1");
        // Guarded, the 20 hit costs 35 percent of itself: 90 − 7 = 83.
        Assert.Equal(83f, Me.CurrentHealth, 3);
        Assert.Equal(82.5f, PlayerMovement.Instance.CurrentStaminaReserve, 3);

        // Twenty seconds ends the 20-second round, and a hit in the rest between rounds changes
        // nothing.
        Play.Run("wait 20");
        float resting = Me.CurrentHealth;
        Me.TakeDamage(10f);
        Assert.Equal(resting, Me.CurrentHealth);

        Play.Run("wait 12");
        Assert.True(Bout.Live);
        Me.TakeDamage(Me.CurrentHealth);
        Play.Run("wait 0.1");
        // A hit equal to all your health leaves you on 1 and down, not dead.
        Assert.Equal(1f, Me.CurrentHealth);
        Assert.True(Me.IsAlive);
        Assert.True(Play.OnScreen("YOU'RE DOWN!"));
    }

    [Fact]
    public void HitsOnTheClubsPeople_OnlyHimInARound_HisBlockAt35_NeverLethal()
    {
        Play.SignedUp();
        var him = Roster.Native(Roster.Fighter(Dunn.Index));
        him.Health.TakeDamage(30f, true);
        Assert.Equal(100f, him.Health.Health);

        him = Fight();
        var lou = Roster.Native(Roster.Ref);
        lou.Health.TakeDamage(30f, true);
        Assert.Equal(100f, lou.Health.Health);
        him.Health.TakeDamage(10f, false);
        Assert.Equal(110f, him.Health.Health, 3);
        // From 110 (his 120 less the 10), a Block above 1 makes him block, so the 20 costs him 35
        // percent: 110 − 7 = 103.
        Dunn.Block = 1.01f;
        him.Health.TakeDamage(20f, false);
        Assert.Equal(103f, him.Health.Health, 3);
        him.Health.TakeDamage(1000f, true);
        Assert.True(him.Health.IsKnockedOut);
        Assert.False(him.Health.IsDead);
    }

    [Fact]
    public void HisKnockdowns_HeRisesWithLessEachTime_TheThirdIsATkoAtTen()
    {
        var him = Fight();
        foreach (var left in new[] { 72f, 50.4f })
        {
            Floor(him);
            HeWillRise();
            Play.Run("wait 11");
            Assert.True(Bout.Live);
            // He rises with 72, then with 50.4, which is 70 percent of 72.
            Assert.Equal(left, him.Health.Health, 2);
        }
        Floor(him);
        // At 10.4 s the count has not yet ended the bout; one more second gives the TKO, the win
        // and rank 9.
        Play.Run("wait 10.4");
        Assert.Equal(0, Career.Wins);
        var said = Play.Run("wait 1");
        Assert.Contains("TKO (three knockdowns) in round 1. Paid $360.", said);
        Assert.Equal((9, 1, 1), (Career.Rank, Career.Wins, Career.Kos));
    }

    [Fact]
    public void HisKnockdown_WithNoChinToGetUp_IsAKnockout()
    {
        var him = Fight();
        Dunn.Chin = 0f;
        Floor(him);
        Assert.Contains("Knockout in round 1", Play.Run("wait 12"));
    }

    [Fact]
    public void YourKnockdowns_MashSpaceToRise_TheThirdStopsItAtFour()
    {
        Fight();
        foreach (var health in new[] { 45f, 30f })
        {
            Me.TakeDamage(100f);
            Mash(15);
            Assert.True(Bout.Live);
            Assert.Equal(health, Me.CurrentHealth);
        }
        Me.TakeDamage(100f);
        Mash(15);
        Play.Run("wait 2.5");
        Assert.Equal(0, Career.Losses);
        Assert.Contains("TKO (three knockdowns) in round 1", Play.Run("wait 0.6"));
        Assert.Equal(1, Career.Losses);
    }

    // Round two always goes to him (a 40 hit on you); round one decides it.
    [Theory]
    [InlineData("he is down", "Unanimous decision (19-18, 19-18, 19-18)", 700)]
    [InlineData("you hit him", "Draw (19-19, 19-19, 19-19)", 520)]
    [InlineData("you are down", "Unanimous decision (17-20, 17-20, 17-20)", 460)]
    public void TheJudges_ScoreEachRound10To9_LessAPointAKnockdown(string roundOne, string cards, float cash)
    {
        // Two rounds of 20 s, and each card is your total against his: a round-one knockdown of
        // him scores 10-8 for you, and round two goes 9-10, giving 19-18.
        var him = Fight(rounds: 2, seconds: 20f);
        if (roundOne == "you hit him") him.Health.TakeDamage(60f, false);
        else if (roundOne == "he is down") { Floor(him); HeWillRise(); Play.Run("wait 11"); }
        else { Me.TakeDamage(100f); Mash(15); }
        // Waits in half-second steps, up to 50 s, until the second round's banner shows.
        for (int i = 0; i < 100 && !Play.OnScreen("ROUND 2 / 2"); i++) Play.Run("wait 0.5");
        Me.TakeDamage(40f);
        Assert.Contains(cards, Play.Run("wait 21"));
        Assert.Equal(cash, S1API.Money.Money.GetCashBalance());
    }
}
