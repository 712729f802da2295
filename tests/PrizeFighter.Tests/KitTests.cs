/*
 * Exercises kit parts under the mod: shop listing registration, the binary glTF loader, Ui's text
 * fitting and button clicks, and the stuck-input watchdog. Private state is reached by reflection:
 * the registered flag is cleared to force a fresh registration, FitSize is invoked directly, and
 * the watchdog's counter is zeroed and then restored. The glTF test builds its file in memory with
 * Glb, so each expected position, normal and bound can be traced to the bytes written.
 */
using System.Reflection;
using System.Text;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;
using Xunit;
using ZenroLix;

namespace PrizeFighter.Tests;

/// <summary>The kit's parts under the mod: shop listings, the glTF reader, Ui's text and buttons, the typing watchdog.</summary>
public class KitTests
{
    /// <summary>
    /// Gives the IDs of the items the named shop lists, in listing order.
    /// </summary>
    private static List<string> Listed(string shop) =>
        GameObject.Find(shop).GetComponent<ShopInterface>().Listings.Select(l => l.Item.ID).ToList();

    [Fact]
    public void Shops_RetriedUntilEveryStoreIsFound_NothingListedTwice_NotSoldNeverListed()
    {
        Play.NewGame();
        var bag = new ItemSpec { Id = "kit_test_bag", Name = "Bag", Price = 10f, Stores = new[] { "Hardware Store", "Corner Store" } };
        var hidden = new ItemSpec { Id = "kit_test_hidden", Name = "Hidden", NotSold = true, Stores = new[] { "Hardware Store", "Back Room" } };
        // Only the test's items are registered again, so the mod's keep their definitions.
        var mods = Catalog.Items.ToList();
        Catalog.Items.Clear();
        Catalog.Add(bag);
        Catalog.Add(hidden);
        try
        {
            // Clearing the flag lets ResetForNewScene run registration again from the start.
            typeof(Registration).GetField("_registered", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
            Registration.ResetForNewScene();
            // By now the Hardware Store lists the bag, and the hidden item, marked NotSold, is not
            // listed even there.
            Play.Run("wait 2.5");
            Assert.Equal(new[] { "kit_test_bag" }, Listed("Hardware Store"));
            // A later retry must not add the bag a second time.
            Play.Run("wait 4.1");
            Assert.Equal(new[] { "kit_test_bag" }, Listed("Hardware Store"));

            // A store that appears later is found on a retry, and the log then names both of the
            // bag's stores.
            new GameObject("Corner Store").AddComponent<ShopInterface>().ShopName = "Corner Store";
            Assert.Contains("For sale at Hardware Store and Corner Store.", Play.Run("wait 2.1"));
            Assert.Equal(new[] { "kit_test_bag" }, Listed("Corner Store"));
            // Once both of the bag's stores are found, a listing cleared by hand is not refilled
            // two seconds later.
            GameObject.Find("Hardware Store").GetComponent<ShopInterface>().Listings.Clear();
            Play.Run("wait 2.1");
            Assert.Empty(Listed("Hardware Store"));
        }
        finally
        {
            Catalog.Items.Clear();
            Catalog.Items.AddRange(mods);
            Play.NewGame();
        }
    }

    // A binary glTF: a node "Stand" (moved, turned, scaled) holding "Plate", one triangle with normals,
    // its indices and a named brass material.
    private static byte[] Glb(int indices = 3)
    {
        // The binary chunk holds three positions (36 bytes), then three normals (36 bytes), then
        // four ushort indices; the last index only pads the 6 index bytes to 8.
        var bin = new MemoryStream();
        var w = new BinaryWriter(bin);
        foreach (var f in new[] { 0f, 0, 0, 1, 0, 0, 0, 1, 0, 0.6f, 0, 0.8f, 0.6f, 0, 0.8f, 0.6f, 0, 0.8f }) w.Write(f);
        foreach (ushort i in new ushort[] { 0, 1, 2, 0 }) w.Write(i);
        // The JSON is written with single quotes, later swapped for double quotes. View 0 spans
        // the 72 float bytes and view 1 the 8 index bytes, so an indices count above 4 asks for
        // more than view 1 holds.
        var json = ("{'scene':0,'scenes':[{'nodes':[0]}],'nodes':[{'name':'Stand','translation':[1,2,3],"
            + "'rotation':[0,0.6,0,0.8],'scale':[2,2,2],'children':[1]},{'name':'Plate','mesh':0}],"
            + "'meshes':[{'primitives':[{'attributes':{'POSITION':0,'NORMAL':1},'indices':2,'material':0}]}],"
            + "'materials':[{'name':'kit_test_brass','pbrMetallicRoughness':{'baseColorFactor':[0.8,0.6,0.2,1]}}],"
            + "'bufferViews':[{'buffer':0,'byteLength':72},{'buffer':0,'byteOffset':72,'byteLength':8}],"
            + "'accessors':[{'bufferView':0,'componentType':5126,'count':3},{'bufferView':0,'byteOffset':36,"
            + "'componentType':5126,'count':3},{'bufferView':1,'componentType':5123,'count':" + indices + "}]}").Replace('\'', '"');
        // glTF chunks must be a multiple of 4 bytes long, so the JSON is padded with spaces; a
        // length of 501 becomes 504.
        var j = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
        var file = new MemoryStream();
        var o = new BinaryWriter(file);
        // The header holds the magic, version 2 and the total length, where 28 is the 12-byte
        // header plus two 8-byte chunk headers. The JSON chunk and the BIN chunk follow, each
        // written as length, type and data.
        o.Write(0x46546C67u); o.Write(2u); o.Write((uint)(28 + j.Length + bin.Length));
        o.Write((uint)j.Length); o.Write(0x4E4F534Au); o.Write(j);
        o.Write((uint)bin.Length); o.Write(0x004E4942u); o.Write(bin.ToArray());
        return file.ToArray();
    }

    [Fact]
    public void Gltf_BuildsTheNodesMeshAndMaterial_MirroredIntoTheEngine_BadFilesThrow()
    {
        var root = GltfLoader.Load(Glb(), "KitTest", null);
        var stand = root.transform.Find("Stand");
        // The loader mirrors x into the engine: translation 1 becomes -1, the rotation's y flips
        // sign and the triangle's winding is reversed.
        Assert.Equal("(-1.00, 2.00, 3.00)", stand.localPosition.ToString());
        Assert.Equal((-0.6f, 0.8f), (stand.localRotation.y, stand.localRotation.w));
        Assert.Equal("(2.00, 2.00, 2.00)", stand.localScale.ToString());
        var plate = stand.Find("Plate").gameObject;
        var mesh = plate.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(3, mesh.vertices.Length);
        Assert.True(mesh.vertices[1] == new Vector3(-1f, 0f, 0f));
        Assert.Equal("(-0.60, 0.00, 0.80)", mesh.normals[2].ToString());
        Assert.Equal(new[] { 0, 2, 1 }, mesh.triangles);
        var mat = plate.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(("kit_test_brass", "RGBA(0.800, 0.600, 0.200, 1.000)"), (mat.name, mat.color.ToString()));
        var box = plate.GetComponent<BoxCollider>();
        // The bounds span the vertices (0,0,0), (-1,0,0) and (0,1,0), giving centre (-0.5, 0.5, 0)
        // and size (1, 1, 0).
        Assert.Equal(("(-0.50, 0.50, 0.00)", "(1.00, 1.00, 0.00)"), (box.center.ToString(), box.size.ToString()));

        var bad = Glb();
        // Breaking the first magic byte, or asking for five indices from an 8-byte view, must
        // throw.
        bad[0] = 0;
        Assert.Throws<InvalidDataException>(() => GltfLoader.Load(bad, "Bad", null));
        Assert.Throws<InvalidDataException>(() => GltfLoader.Load(Glb(indices: 5), "Short", null));
        Assert.Throws<FileNotFoundException>(() => GltfLoader.LoadEmbedded("PF_Nothing.glb", null));
    }

    [Fact]
    public void FittedText_ShrinksToItsBox_NeverUnder55Percent()
    {
        // FitSize is private, so it is invoked through reflection with a 200 by 32 box, a bold
        // style and a base size of 20.
        var fit = typeof(Ui).GetMethod("FitSize", BindingFlags.NonPublic | BindingFlags.Static)!;
        int Fit(string text, bool wrap) => (int)fit.Invoke(null, new object[]
            { new Rect(0, 0, 200, 32), text, new GUIStyle { fontStyle = FontStyle.Bold, wordWrap = wrap }, 20 })!;
        Assert.Equal(20, Fit("Fight now", false));
        Assert.Equal(12, Fit("A rather long line of text", false));
        Assert.Equal(14, Fit("Hold left mouse to load a punch", true));
        // However long the text, the size stops at 11, which is 55% of 20 rounded down.
        Assert.Equal(11, Fit(new string('x', 80), false));
    }

    [Fact]
    public void Buttons_AClickIsTakenOnce_ADisabledButtonLeavesIt()
    {
        Play.NewGame();
        var r = new Rect(100, 100, 200, 40);
        // GUI y runs from the top, so this puts the mouse at (200, 120), inside r but outside the
        // button at x 400.
        StubEngine.MousePosition = new Vector2(200, Screen.height - 120);
        Play.Run("press Mouse0");
        Assert.False(Ui.Button(new Rect(400, 100, 200, 40), "Elsewhere"));
        Assert.True(Ui.Button(r, "A"));
        // The first button under the mouse takes the click, and a second in the same frame gets
        // nothing.
        Assert.False(Ui.Button(r, "B"));
        Play.Run("wait 0.1", "press Mouse0");
        // A disabled button leaves the new click for the next enabled one.
        Assert.False(Ui.Button(r, "A", enabled: false));
        Assert.True(Ui.Button(r, "B"));
    }

    [Fact]
    public void StuckTyping_ClearedAfterTwoQuietSeconds_NotWhileTheUiOrCursorIsInUse_LoggedFiveTimes()
    {
        Play.NewGame();
        var cam = PlayerCamera.Instance;
        // Each pair switches on a state that counts as the UI or cursor being in use, then undoes
        // it.
        var busy = new (Action On, Action Off)[]
        {
            (() => cam.AddActiveUIElement("test"), () => cam.RemoveActiveUIElement("test")),
            (() => Cursor.visible = true, () => Cursor.visible = false),
            (() => Cursor.lockState = CursorLockMode.None, () => Cursor.lockState = CursorLockMode.Locked),
        };
        // _fixed is zeroed for this test and restored in finally.
        var logged = typeof(StuckInput).GetField("_fixed", BindingFlags.NonPublic | BindingFlags.Static)!;
        var was = logged.GetValue(null);
        logged.SetValue(null, 0);
        var said = "";
        try
        {
            foreach (var (on, off) in busy)
            {
                on();
                GameInput.IsTyping = true;
                // While the UI or cursor is busy, three seconds pass without the flag being
                // cleared.
                try { said += Play.Run("wait 3"); Assert.True(GameInput.IsTyping); }
                finally { off(); }
                // After the busy state ends, 1.6 seconds is short of two quiet seconds, and two
                // more clear the flag.
                said += Play.Run("wait 1.6");
                Assert.True(GameInput.IsTyping);
                said += Play.Run("wait 2");
                Assert.False(GameInput.IsTyping);
            }
            // A suppressed key state is also cleared within three and a half seconds, three times
            // over.
            for (int i = 0; i < 3; i++)
            {
                FybCommon.Keys.Suppressed = true;
                said += Play.Run("wait 3.5");
                Assert.False(FybCommon.Keys.Suppressed);
            }
        }
        finally { logged.SetValue(null, was); }
        // Split gives one more piece than there are matches, hence the minus one.
        Assert.Equal(5, said.Split("still typing (typing); cleared").Length - 1);
    }
}
