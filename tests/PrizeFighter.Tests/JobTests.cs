/*
 * Runs the mod end to end through Play, a scripted session that moves the player, presses keys,
 * waits game time and returns the log text. Each test starts a new game or signs up, then drives
 * the door, hall, desk, rankings board and bouts through commands. It then checks the screen text,
 * the log lines and the Career, Entrance, Arena and Bout state. Settings a test changes go through
 * With or a finally block, since the preferences and the local player are shared by every test.
 */
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using PrizeFighterMod;
using UnityEngine;
using Xunit;

namespace PrizeFighter.Tests;

/// <summary>One short test a job, through the mod as the loader starts it.</summary>
public class JobTests
{
    /// <summary>
    /// Boots the mod once, before any test in this class runs.
    /// </summary>
    static JobTests() => Play.Run();

    [Fact]
    public void Load_StartsTheModWithItsSettingsBeltAndHooks()
    {
        // Lets the loader's startup finish so that the load line has been logged.
        Play.Run("wait 0.1");
        Assert.Contains("[Prize Fighter] Prize Fighter - Boxing Career loaded", Play.All);
        Assert.Equal(3, FightCore.Rounds.Value);
        Assert.True(FightCore.ShowOnMap.Value);
        Assert.Contains(ZenroLix.Catalog.Items, s => s.Id == FightCore.BeltId);
        // TakeDamage must carry a Harmony prefix once the mod has applied its patches.
        Assert.NotEmpty(HarmonyLib.Harmony.GetPatchInfo(typeof(Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth)
            .GetMethod("TakeDamage"))!.Prefixes);
    }

    [Fact]
    public void Front_StandsAtTheDoorWithItsMapMarkerUnlessTurnedOff()
    {
        Assert.Contains("the Iron Bell's door is at (-146.7, -3.9, 80.9)", Play.NewGame());
        var front = GameObject.Find("pf_ClubFront")!;
        Assert.Equal(Entrance.Door, front.transform.position);
        // The sign, both posters and the light are children of the front, found by name.
        foreach (var part in new[] { "PF_Sign", "PF_Poster", "PF_Poster2", "SignLight" })
            Assert.NotNull(front.transform.Find(part));
        Assert.Contains("map markers: Iron Bell Boxing", Play.Run("status"));
        // Turned off here and always turned back on in finally, so later tests still see the
        // marker.
        FightCore.ShowOnMap.Value = false;
        try
        {
            Play.NewGame();
            Assert.Contains("map markers: none", Play.Run("status"));
        }
        finally { FightCore.ShowOnMap.Value = true; }
    }

    [Fact]
    public void GoingIn_RefusedInAVehicleOrWithThePoliceThenBuildsTheHall()
    {
        Play.NewGame();
        // Stands 3 units in front of the door, looks at it near head height, presses E and waits
        // two seconds to go through.
        var door = new[] { "at -146.7 -3.9 77.9", "look -146.7 -2.7 80.9", "wait 0.1", "press E", "wait 2" };
        // Reset in finally so that a failed assertion can't leave the player seated for the next
        // test.
        Player.Local.IsInVehicle = true;
        try { Play.Run(door); }
        finally { Player.Local.IsInVehicle = false; }
        Assert.True(Play.OnScreen("get out of the vehicle first"));
        // Punching the passer-by brings the police for a minute.
        Play.Run("at -149.8 -3.9 77.9", "look -150.7 -2.3 77.9", "hold Mouse0", "wait 0.2", "release Mouse0", "wait 0.1");
        Play.Run(door);
        Assert.True(Play.OnScreen("the doorman won't let you in with the cops on your tail"));
        Assert.False(Entrance.Inside);
        // Sixty-one seconds outlasts the minute of police attention, and the extra tenth lets the
        // prompt refresh.
        Play.Run("wait 61", "wait 0.1");
        Assert.True(Play.OnScreen("[E] Iron Bell Boxing Club - go in"));
        // The log from going in and the status report are joined, so one string holds the sound,
        // position and staff lines.
        var said = Play.Run("press E", "wait 2") + Play.Run("status");
        Assert.True(Entrance.Inside && Arena.Built);
        Assert.Contains("[Sound] PF_Crowd", said);
        Assert.Contains("position: (-146.0, 520.1, 61.6)", said);
        Assert.Contains("Sal Moretti at (-151.6, 520.0, 60.8)", said);
        Assert.Contains("Lou Parker at (-146.0, 521.1, 71.3)", said);
        Assert.True(Play.OnScreen("Welcome to the Iron Bell, kid."));
    }

    [Fact]
    public void GoingOut_ByTheExitDoorAndWhenSlippingOutOfTheHall()
    {
        Play.NewGame();
        Play.GoIn();
        // Stands at the hall's exit and looks up at its door.
        Play.Run("at -146 520.1 60.4", "look -146 521.2 59.2", "wait 0.1");
        Assert.True(Play.OnScreen("[E] Leave the Iron Bell"));
        Play.Run("press E", "wait 2");
        Assert.False(Entrance.Inside || Arena.Built);
        AssertOutsideTheDoor();

        Play.GoIn();
        // Each of the first three drops below the hall is caught, and the player is put back at
        // the entrance, still inside the hall.
        for (int i = 0; i < 3; i++)
        {
            Assert.Contains("putting you back at the entrance", Play.Run("at -146 510 61.6", "wait 1"));
            Assert.True(Arena.InsideHall(Player.Local.transform.position));
        }
        // The fourth fall, held for five seconds, shuts the hall instead.
        Assert.Contains("closing it up", Play.Run("at -146 510 61.6", "wait 5"));
        Assert.False(Entrance.Inside || Arena.Built);
        // With the hall shut, standing at its height sends the player to the club's outside door.
        Assert.Contains("putting you back outside the door", Play.Run("at -146 520.6 61.6", "wait 0.1"));
        AssertOutsideTheDoor();
    }

    [Fact]
    public void SignUp_MenuOpensAndClosesAndTakesTheFee()
    {
        Play.NewGame();
        Play.GoIn();
        Assert.Contains("[E] Talk to Sal (sign up to fight)", Play.Run("at -151.6 520.1 62.8", "look -151.6 521.4 60.8", "wait 0.1", "screen"));
        Play.Run("press E", "wait 0.1");
        Assert.True(Club.MenuOpen);
        // The button is greyed while the player can't pay the fee, and the click on it below must
        // sign nobody up.
        Assert.True(Play.OnScreen("Sign up ($100)  (greyed)"));
        Play.Run("press Escape", "wait 0.1");
        Assert.False(Club.MenuOpen);
        Play.TalkToSal();
        Play.Run("click Sign up ($100)", "wait 0.1", "click Close", "wait 0.1");
        Assert.False(Career.SignedUp || Club.MenuOpen);

        // Five hundred in cash, less the 100 fee, leaves the 400 checked below.
        var said = Play.Run("cash 500") + Play.TalkToSal() + Play.Run("click Sign up ($100)", "wait 0.1");
        Assert.Contains("signed up as an unranked fighter", said);
        Assert.True(Career.SignedUp);
        Assert.Equal(400f, S1API.Money.Money.GetCashBalance());
        Assert.True(Play.OnScreen("Fight now"));
    }

    [Fact]
    public void Rankings_BoardBeltCaseRingAndYourLine()
    {
        Play.NewGame();
        Play.GoIn();
        Play.Run("at -140.4 520.1 61.2", "look -140.4 521.7 59.25", "wait 0.1");
        Assert.True(Play.OnScreen("[E] Rankings"));
        Play.Run("press E", "wait 0.1");
        var board = Play.Screen();
        // On the board each name follows its rank label, so the entry after "Champion" is the belt
        // holder.
        Assert.Equal("Dominic \"The King\" Cruz", board[board.IndexOf("Champion") + 1]);
        Assert.Equal("Ray \"Rusty\" Dunn", board[board.IndexOf("#9") + 1]);
        // A player who hasn't signed up has no line on the board.
        Assert.DoesNotContain("You", board);
        Play.Run("click Close", "at -136.4 520.1 61.6", "look -136.4 521.1 60.1", "wait 0.1");
        Assert.True(Play.OnScreen("The Iron Bell championship belt. Held by Dominic \"The King\" Cruz."));
        Play.Run("at -146 521.1 74", "wait 0.1");
        Assert.True(Play.OnScreen("Sign up with Sal at the desk by the door to fight here."));

        Play.Run("cash 500");
        Play.TalkToSal();
        Play.Run("click Sign up ($100)", "wait 0.1");
        // Setting the rank directly puts the player's line under #5, and the next fighter takes
        // #6.
        Career.Rank = 5;
        Play.Run("click Rankings", "wait 0.1");
        board = Play.Screen();
        Assert.Contains("You", board);
        Assert.Equal("#5", board[board.IndexOf("You") - 1]);
        Assert.Equal("Marcus \"The Hammer\" Hale", board[board.IndexOf("#6") + 1]);
    }

    [Fact]
    public void Fight_WonOnTheCardsPaysThePurseAndMovesYouUp()
    {
        // Two 20 s rounds against a softer Dunn; one light punch a round, guard up all along.
        With(FightCore.Rounds, 2, () => With(FightCore.RoundSeconds, 20f, () => With(FightCore.Difficulty, 0.5f, () =>
        {
            Play.SignedUp();
            Assert.Contains("vs Ray \"Rusty\" Dunn (#9), 2 rounds", Play.Run("click Fight now", "wait 1"));
            Assert.True(Play.OnScreen("Ladies and gentlemen, welcome to fight night at the Iron Bell!"));
            // The guard (right mouse) goes up late in round one and stays held until after the
            // decision.
            Play.Run("wait 16", "hold Mouse1", "wait 1");
            Assert.Contains("You punch Ray Dunn", Punch());
            // This waits into the break between rounds, where the corner's advice shows.
            Play.Run("wait 18.5");
            Assert.True(Play.OnScreen("Your corner: "));
            Play.Run("wait 13");
            Assert.Contains("You punch Ray Dunn", Punch());
            var said = Play.Run("wait 19.5");
            Assert.True(Play.OnScreen("YOU WIN!"));
            Assert.Contains("won vs Ray \"Rusty\" Dunn", said);
            Play.Run("release Mouse1", "wait 8");
            Assert.Equal(700f, S1API.Money.Money.GetCashBalance());
            // Beating the #9 man gives rank 9, a 1-0 record and one win noted against slot 9.
            Assert.Equal((9, "1-0", 1), (Career.Rank, Career.Record, Career.Beaten[9]));
            Assert.False(Bout.Active);
        })));
    }

    [Fact]
    public void Knockdowns_YouBeatTheCountThenHeIsKnockedOutOrStopped()
    {
        With(DevKeys, true, () =>
        {
            Play.SignedUp();
            Play.FightNow();
            // With dev keys on, Left Alt + Left Shift + / knocks the player down while the guard
            // is held.
            Play.Run("hold Mouse1", "hold LeftAlt", "hold LeftShift", "press Slash", "release LeftShift", "release LeftAlt", "wait 1.5");
            Assert.True(Play.OnScreen("Mash SPACE to get up!"));
            var refArm = Roster.Ref.gameObject.GetComponentsInChildren<Transform>(true).First(t => t.name == "mixamorig:RightArm");
            // The referee's right arm is raised to 80 degrees about z while he counts.
            Assert.Equal(Quaternion.Euler(0f, 0f, 80f), refArm.localRotation);
            // Nine taps of Space beat the count at 1.
            for (int i = 0; i < 9; i++) Play.Run("press Space", "wait 0.04");
            Assert.True(Play.OnScreen("You're up at 1!") && Bout.Live);
            var said = KnockHimOut();
            // Either ending is accepted: a knockout, or a stoppage after three knockdowns, both in
            // round 1.
            Assert.Matches("won vs Ray \"Rusty\" Dunn - (Knockout|TKO \\(three knockdowns\\)) in round 1", said);
            Assert.Equal((1, 9), (Career.Kos, Career.Rank));
            Assert.Equal(760f, S1API.Money.Money.GetCashBalance());
        });
    }

    [Fact]
    public void Title_WonWithFullPocketsCollectedAtTheDeskThenLostInADefence()
    {
        With(FightCore.TitleRounds, 2, () => With(DevKeys, true, () =>
        {
            Play.SignedUp();
            // At rank 1 the next bout is the title fight against the champion.
            Career.Rank = 1;
            // With full pockets the belt is not handed over, so it is owed and missing from the
            // inventory.
            Play.Run("fill", "wait 0.1");
            Assert.True(Play.OnScreen("TITLE FIGHT") && Play.OnScreen("2 rounds of 90 seconds"));
            Play.FightNow();
            Play.Run("hold Mouse1");
            Assert.Contains("won vs Dominic \"The King\" Cruz", KnockHimOut());
            Assert.True(Career.Champion && Career.BeltOwed);
            Assert.DoesNotContain("pf_belt", Play.Run("status"));

            // Eight seconds let the bout wrap up, and emptying the pockets makes room to collect
            // the belt from Sal.
            Play.Run("wait 8", "empty");
            Play.TalkToSal();
            Play.Run("click Collect your belt", "wait 0.1");
            Assert.Contains("Iron Bell Championship Belt (pf_belt) x1", Play.Run("status"));
            Assert.False(Career.BeltOwed);
            Assert.True(Play.OnScreen("TITLE DEFENCE #1"));

            // Out of the ring for ten seconds: disqualified, and the belt goes back to Cruz.
            Play.FightNow();
            // z 66 is outside the ring, and eleven seconds passes the ten allowed there.
            Play.Run("at -146 520.1 66", "wait 11");
            Assert.True(Play.OnScreen("THE BELT IS GONE"));
            // Losing the defence leaves the player at rank 1 and puts Cruz back in slot 0.
            Assert.Equal((1, "cruz"), (Career.Rank, Career.AtSlot(0).Key));
        }));
    }

    [Fact]
    public void Career_KeptInTheSaveAndAGuestKeepsALocalCopyPerHost()
    {
        Play.SignedUp();
        Career.Rank = 4;
        // A save, a return to the menu and a reload keep the signed-up state and the rank.
        Play.Run("save", "menu", "load", "wait 0.1");
        Assert.True(Career.SignedUp && Career.Rank == 4);
        With(DevKeys, true, () =>
        {
            try
            {
                // Joining as guest of host 111 loads that host's local copy, which starts
                // unsigned.
                Play.Run("guest 111", "load", "wait 0.1");
                Assert.False(Career.SignedUp);
                Play.GoIn();
                Play.TalkToSal();
                Assert.False(Club.MenuOpen);
                Assert.True(Play.OnScreen("only the host can sign up and book fights in co-op"));
                // The dev key signs a guest up, but the fight stays refused.
                Play.Run("hold LeftAlt", "press Slash", "release LeftAlt", "wait 0.1");
                Assert.True(Career.SignedUp && !Bout.Active && Play.OnScreen("Only the host can fight in co-op."));
                // Another host keeps a separate copy, and going back to 111 finds the sign-up
                // again.
                Play.Run("menu", "guest 222", "load");
                Assert.False(Career.SignedUp);
                Play.Run("menu", "guest 111", "load");
                Assert.True(Career.SignedUp);
            }
            finally { Play.Run("guest 0"); }
        });
    }

    [Fact]
    public void Save_InsideTheHallPutsYouOutsideTheDoor()
    {
        Play.NewGame();
        Play.GoIn();
        // Saving from inside the hall and reloading must place the player outside the door, not in
        // the hall.
        var said = Play.Run("at -140 520.1 70", "save", "menu", "load", "wait 0.1");
        Assert.Contains("the save has you outside the club's door", said);
        AssertOutsideTheDoor();
        Assert.False(Entrance.Inside);
    }

    /// <summary>
    /// Within a hundredth of a unit of the spot outside the door.
    /// </summary>
    private static void AssertOutsideTheDoor() =>
        Assert.True(Vector3.Distance(Player.Local.transform.position, Entrance.Outside) < 0.01f);

    // Looks at the man in the other corner and throws a quick punch.
    private static string Punch()
    {
        var at = Roster.Fighter(Bout.Opp.Index).gameObject.transform.position;
        // Aims 1.6 above the opponent's feet; Invariant keeps a '.' decimal point whatever the
        // culture, so the look command parses.
        return Play.Run(FormattableString.Invariant($"look {at.x} {at.y + 1.6f} {at.z}"), "hold Mouse0", "wait 0.1", "release Mouse0", "wait 0.1");
    }

    // Left Alt + / knocks him down each time he beats the count; the third knockdown at the latest ends it.
    private static string KnockHimOut()
    {
        var said = "";
        // Stops as soon as the win is logged, so at most three knockdowns are thrown, and the 12.5
        // s wait gives each count time to finish.
        for (int i = 0; i < 3 && !said.Contains("won vs"); i++)
            said += Play.Run("hold LeftAlt", "press Slash", "release LeftAlt", "wait 12.5");
        return said;
    }

    /// <summary>
    /// Fetched through CreateEntry on the PrizeFighter category each time it is read, with false as
    /// the default.
    /// </summary>
    private static MelonPreferences_Entry<bool> DevKeys => MelonPreferences.GetCategory("PrizeFighter").CreateEntry("DevKeys", false);

    // Runs with a setting changed, then puts it back and lets go of the guard.
    private static void With<T>(MelonPreferences_Entry<T> setting, T value, Action run)
    {
        var was = setting.Value;
        setting.Value = value;
        // The restore sits in finally, so even a failed assertion leaves the setting as it was.
        try { run(); }
        finally { setting.Value = was; Play.Run("release Mouse1"); }
    }
}
