/*
 * Checks where the club's entrance is placed and that a save made inside the arena is moved back
 * outside. PlaceAgain unloads and re-places the entrance, so one scene can be tried with and
 * without the building. The save test builds PlayerData at chosen spots and reads back the
 * position and rotation it keeps.
 */
using Il2CppScheduleOne.Persistence.Datas;
using PrizeFighterMod;
using UnityEngine;
using Xunit;

namespace PrizeFighter.Tests;

/// <summary>Where the club's door goes, and a save never leaving you in the arena.</summary>
public class EntranceTests
{
    private static readonly Vector3 GlassDoor = new(-146.7f, -3.9f, 80.9f);

    /// <summary>
    /// Returns only the log text written by this placement, by slicing Play.All from the length it
    /// had before Place ran.
    /// </summary>
    private static string PlaceAgain()
    {
        Entrance.Unload();
        Play.Run("wait 0.04");
        int from = Play.All.Length;
        Entrance.Place();
        return Play.All[from..];
    }

    [Fact]
    public void Door_TheGlassDoorBeatsAPlainerOneFartherOut_FacingAwayFromTheBuilding_NoBuildingKeepsTheUsualSpot()
    {
        Play.NewGame();
        try
        {
            var building = GameObject.Find("Community center");
            var back = GameObject.CreatePrimitive(PrimitiveType.Cube);
            back.name = "Back Door";
            back.transform.SetParent(building.transform, false);
            back.transform.localPosition = new Vector3(0f, 1.2f, 9f);
            Assert.Contains("2 door(s) on the community center; using 'Metal Glass Door'", PlaceAgain());
            Assert.True(Entrance.Door == GlassDoor && Entrance.Out == Vector3.back, $"{Entrance.Door} {Entrance.Out}");

            // With the building renamed, the lookup fails, yet the door stays at the glass door
            // and the front is still built.
            building.name = "Gone";
            Assert.Contains("the community center wasn't found", PlaceAgain());
            Assert.True(Entrance.Door == GlassDoor);
            Assert.NotNull(GameObject.Find("pf_ClubFront"));
        }
        finally { Play.NewGame(); }
    }

    [Fact]
    public void SaveInTheArenaPocket_MovesYouOutsideFacingOut_ASaveOutsideIsLeftAlone()
    {
        Play.NewGame();
        // Both spots lie in the arena pocket: the hall's entry spot, and one 8 units beyond the
        // hall's half-width and 15 below its origin.
        foreach (var inside in new[] { Arena.EntrySpot, Arena.Origin + new Vector3(Arena.HX + 8f, -15f, 0f) })
        {
            var data = new PlayerData("p", inside, 10f, true);
            Assert.Equal(Entrance.Outside.ToString(), data.Position.ToString());
            Assert.Equal(180f, data.Rotation, 2);
        }
        var outside = new PlayerData("p", new Vector3(-146.7f, -3.9f, 77.9f), 10f, true);
        Assert.Equal((-146.7f, 77.9f, 10f), (outside.Position.x, outside.Position.z, outside.Rotation));
    }
}
