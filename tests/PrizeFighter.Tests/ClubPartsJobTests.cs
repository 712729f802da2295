/*
 * Each test starts a game through Play, runs a script of timed inputs and waits, and checks scene
 * objects, settings or the printed log. The string arrays at the top are reusable input scripts
 * that Cat joins into one, and Gloves counts glove objects under a GameObject. Settings and
 * DevKeys change shared MelonPreferences values, so they restore them in finally blocks whether or
 * not an assertion fails.
 */
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using PrizeFighterMod;
using UnityEngine;
using Xunit;

namespace PrizeFighter.Tests;

/// <summary>One short test a job for the club's parts: its people, gloves, sounds, settings, dev keys and the belt.</summary>
public class ClubPartsJobTests
{
    /// <summary>
    /// The left mouse button held for one second, then half a second of waiting.
    /// </summary>
    private static readonly string[] Punch = { "hold Mouse0", "wait 1", "release Mouse0", "wait 0.5" };
    /// <summary>
    /// Alt+Slash and Shift+Alt+Slash are the two dev-key chords.
    /// </summary>
    private static readonly string[] AltSlash = { "hold LeftAlt", "press Slash", "release LeftAlt", "wait 0.1" };
    private static readonly string[] ShiftAltSlash = { "hold LeftShift", "hold LeftAlt", "press Slash", "release LeftAlt", "release LeftShift", "wait 0.1" };

    private static string[] Cat(params string[][] parts) => parts.SelectMany(p => p).ToArray();

    /// <summary>
    /// Counts transforms whose names start with pf_Glove, inactive ones included.
    /// </summary>
    private static int Gloves(GameObject go) => go.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("pf_Glove"));

    [Fact]
    public void People_SpawnParkedHiddenAndAPunchNeitherHurtsNorCallsThePolice()
    {
        Assert.Contains("the club's people - 10 fighters, referee here, promoter here", Play.NewGame());
        // Ten fighters, the referee and the promoter.
        Assert.Equal(12, Roster.All().Count());
        foreach (var n in Roster.All())
        {
            var nat = Roster.Native(n);
            // Parked people are neither drawn nor solid.
            Assert.False(nat.isVisible || nat.GetComponent<CapsuleCollider>().enabled);
            Assert.True(Vector3.Distance(nat.transform.position, new Vector3(-145.2f, -3.85f, 70f)) < 3f, nat.fullName);
        }
        Play.GoIn();
        // Stands next to one of the club's people, punches him twice and asks for the status
        // lines.
        var said = Play.Run(Cat(new[] { "at -151.6 520.1 61.9", "look -151.6 521.4 60.8", "wait 0.1" }, Punch, Punch, new[] { "status" }));
        Assert.Contains("You punch Sal Moretti (60)", said);
        // His health is still full after both punches.
        Assert.Contains("Sal Moretti at (-151.6, 520.0, 60.8), health 100/100", said);
        Assert.Contains("police: None", said);
        Assert.DoesNotContain("reports you", said);
    }

    [Fact]
    public void Gloves_OnHimAndYouDuringTheFightAndOffAfter()
    {
        Play.SignedUp();
        Play.FightNow();
        var him = Roster.Native(Roster.Fighter(Bout.Opp.Index)).gameObject;
        var body = Player.Local.Avatar.gameObject;
        var firstPerson = Singleton<ViewmodelAvatar>.Instance.Avatar.gameObject;
        // Two gloves each on him, your body and your first-person view.
        Assert.Equal(2, Gloves(him));
        Assert.Equal(2, Gloves(body));
        Assert.Equal(2, Gloves(firstPerson));
        Play.Run("wait 120");
        Assert.False(Bout.Active);
        // 120 s later the bout is over and your gloves are gone, while his stay until you leave.
        Assert.Equal(0, Gloves(body));
        Assert.Equal(0, Gloves(firstPerson));
        // Walks to the door and presses E to go out.
        Play.Run("at -146 520.1 60.5", "look -146 521.2 59.2", "wait 0.1", "press E", "wait 2");
        Assert.False(Entrance.Inside);
        Assert.Equal(0, Gloves(him));
    }

    [Fact]
    public void Sounds_BellCrowdCheerThudAndTickArePrinted()
    {
        // Log length now, so only lines printed from here on are searched.
        int from = Play.All.Length;
        Play.SignedUp();
        Play.FightNow();
        Play.Run("wait 120");
        var said = Play.All[from..];
        foreach (var clip in new[] { "PF_Crowd", "PF_Bell", "PF_Roar", "PF_Thud", "PF_Tick" })
            Assert.Contains("[Sound] " + clip + " at", said);
    }

    [Fact]
    public void Settings_EachChangesWhatItNames()
    {
        Play.NewGame();
        try
        {
            FightCore.Rounds.Value = 2;
            FightCore.TitleRounds.Value = 7;
            FightCore.RoundSeconds.Value = 40f;
            FightCore.Difficulty.Value = 2f;
            FightCore.PrizeMultiplier.Value = 2f;
            FightCore.ShowOnMap.Value = false;
            Play.SignedUp();
            Assert.True(Play.OnScreen("2 rounds of 40 seconds"));
            Assert.Contains("map markers: none", Play.Run("status"));
            // 240 is twice the first opponent's 120 at difficulty 2.
            Assert.Contains("2 rounds, he has 240 health", Play.FightNow());
            Assert.True(Play.OnScreen("0:38"));
            Assert.Contains("Paid $120.", Play.Run("wait 120"));
            Career.Rank = 1;
            // At rank 1 the fight is a title fight, so the seven-round setting applies.
            Assert.Contains("7 rounds, he has 640 health", Play.TalkToSal() + Play.Run("click Fight now"));
        }
        finally
        {
            FightCore.Rounds.Value = 3;
            FightCore.TitleRounds.Value = 5;
            FightCore.RoundSeconds.Value = 90f;
            FightCore.Difficulty.Value = 1f;
            FightCore.PrizeMultiplier.Value = 1f;
            FightCore.ShowOnMap.Value = true;
        }
    }

    [Fact]
    public void DevKeys_WorkWhenOnAndDoNothingWhenOff()
    {
        Play.NewGame();
        // Returns the DevKeys entry, with false only as the default if it does not exist yet.
        var dev = MelonPreferences.GetCategory("PrizeFighter").CreateEntry("DevKeys", false);
        var door = new Vector3(-146.7f, -3.8f, 79.2f);
        Play.Run("at -130 -3.9 60");
        Assert.DoesNotContain("dev:", Play.Run(AltSlash));
        // With the keys off, Alt+Slash neither prints nor moves you.
        Assert.True(Vector3.Distance(Player.Local.transform.position, door) > 10f);
        try
        {
            dev.Value = true;
            // With the keys on, the same chord outside takes you to the club's door.
            Assert.Contains("dev: at the club's door", Play.Run(AltSlash));
            Assert.True(Vector3.Distance(Player.Local.transform.position, door) < 0.5f);
            Play.GoIn();
            Assert.Contains("fight on - you (Unranked, 0-0)", Play.Run(AltSlash));
            Play.Run("wait 17");
            // During a fight, Shift+Alt+Slash knocks you down and Alt+Slash knocks him down.
            Assert.Contains("dev: knocked you down", Play.Run(ShiftAltSlash));
            Assert.True(Play.OnScreen("YOU'RE DOWN!"));
            Assert.Contains("lost vs", Play.Run("wait 30"));
            Assert.Contains("fight on - you (Unranked, 0-1)", Play.Run(AltSlash));
            Play.Run("wait 17");
            Assert.Contains("dev: knocked him down", Play.Run(AltSlash));
            Assert.True(Play.OnScreen("KNOCKDOWN!"));
            Play.Run("wait 120");
            // After the bout, Shift+Alt+Slash puts you outside the door.
            Assert.Contains("outside the door: True", Play.Run(ShiftAltSlash));
        }
        finally { dev.Value = false; }
    }

    [Fact]
    public void Belt_IsAGameItemWithItsIconNotSoldAndStorable()
    {
        Play.NewGame();
        Play.Run("wait 7");
        var belt = Registry.GetItem<StorableItemDefinition>(FightCore.BeltId);
        Assert.Equal("Iron Bell Championship Belt", belt.Name);
        Assert.Equal(256, belt.Icon.texture.width);
        Assert.NotEmpty(belt.StoredItem._coordinateFootprintTilePairs);
        // No shop in the scene lists the belt.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<ShopInterface>().SelectMany(s => s.Listings), l => l.Item == belt);
        Assert.True(Belt.Give());
        // The given belt survives a save and load.
        Assert.Contains("Iron Bell Championship Belt (pf_belt) x1", Play.Run("save", "load", "wait 0.1", "status"));
    }
}
