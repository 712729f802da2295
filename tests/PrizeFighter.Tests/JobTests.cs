using PrizeFighterMod;
using Xunit;

namespace PrizeFighter.Tests;

/// <summary>One short test a job, through the mod as the loader starts it.</summary>
public class JobTests
{
    [Fact]
    public void Load_StartsTheModWithItsSettingsBeltAndHooks()
    {
        Play.Run("wait 0.1");
        Assert.Contains("[Prize Fighter] Prize Fighter - Boxing Career loaded", Play.All);
        Assert.Equal(3, FightCore.Rounds.Value);
        Assert.True(FightCore.ShowOnMap.Value);
        Assert.Contains(ZenroLix.Catalog.Items, s => s.Id == FightCore.BeltId);
        Assert.NotEmpty(HarmonyLib.Harmony.GetPatchInfo(typeof(Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth)
            .GetMethod("TakeDamage"))!.Prefixes);
    }

    [Fact]
    public void SignUp_TakesTheFeeAndPutsYouOnTheLadder()
    {
        var said = Play.SignedUp();
        Assert.Contains("signed up as an unranked fighter", said);
        Assert.True(Career.SignedUp);
        Assert.Equal(400f, S1API.Money.Money.GetCashBalance());
        Assert.True(Play.OnScreen("Fight now"));
    }
}
