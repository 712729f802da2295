/*
 * Drives kit pieces through a new game: the watchdog that clears a stuck typing flag, the storage
 * screen's column change, Statics.Writable and Ui drawing. The Ui test patches GUI.Label and
 * Graphics.DrawTexture with Harmony prefixes that record every call into Labels and Pictures. It
 * then checks the recorded rectangles, font sizes and backgrounds against the shapes it asked for.
 */
using HarmonyLib;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Xunit;
using ZenroLix;

namespace PrizeFighter.Tests;

/// <summary>One short test a job for the kit: the typing watchdog, the storage screen, Statics and Ui.</summary>
public class KitJobTests
{
    [Fact]
    public void StuckTyping_ClearedAfterTwoSecondsWhenNothingElseIsOn()
    {
        Play.NewGame();
        Play.GoIn();
        Play.TalkToSal();
        GameInput.IsTyping = true;
        try
        {
            // Sal's menu is open, so three seconds pass without the flag being cleared.
            Play.Run("wait 3");
            Assert.True(GameInput.IsTyping);
            // One second after closing is not yet enough, and two more clear the flag.
            Play.Run("click Close", "wait 1");
            Assert.True(GameInput.IsTyping);
            Play.Run("wait 2");
            Assert.False(GameInput.IsTyping);
        }
        finally { GameInput.IsTyping = false; }
    }

    [Fact]
    public void StorageGrid_ColumnsWidensTheScreenAndTheNextOpenOrCloseRestoresIt()
    {
        Play.NewGame();
        var menu = Singleton<StorageMenu>.Instance;
        var grid = menu.SlotGridLayout;
        var button = menu.CloseButtonContainer;
        var at = button.anchoredPosition;
        menu.Open("Cabinet", "");
        StorageGrid.Columns(menu, 6, 20);
        // Calling twice must give the same layout as calling once, not shift the button a second
        // time.
        StorageGrid.Columns(menu, 6, 20);
        Assert.Equal(6, grid.constraintCount);
        Assert.Equal(at.y - 3 * (grid.cellSize.y + grid.spacing.y), button.anchoredPosition.y);
        menu.Close();
        Assert.Equal(4, grid.constraintCount);
        Assert.Equal(at, button.anchoredPosition);
        // A change asked for while the screen is closed must not carry into the next open, which
        // shows the default 4 columns.
        StorageGrid.Columns(menu, 8, 8);
        menu.Open("Safe", "");
        Assert.Equal(4, grid.constraintCount);
        Assert.Equal(at, button.anchoredPosition);
        menu.Close();
    }

    [Fact]
    public void Writable_IsTrueOnlyForAStaticFieldThatIsNotAConstant()
    {
        // Player.Local is a settable static; PlayerFile is a constant, Health is not static, and
        // an unknown name gives false.
        Assert.True(Statics.Writable<Il2CppScheduleOne.PlayerScripts.Player>(nameof(Il2CppScheduleOne.PlayerScripts.Player.Local)));
        Assert.False(Statics.Writable<Il2CppScheduleOne.Persistence.SaveManager>(nameof(Il2CppScheduleOne.Persistence.SaveManager.PlayerFile)));
        Assert.False(Statics.Writable<Il2CppScheduleOne.PlayerScripts.Player>(nameof(Il2CppScheduleOne.PlayerScripts.Player.Health)));
        Assert.False(Statics.Writable<Il2CppScheduleOne.PlayerScripts.Player>("Nothing"));
    }

    private static readonly List<(Rect R, string Text, int Size, Texture2D Back)> Labels = new();
    private static readonly List<Rect> Pictures = new();
    private static void OnLabel(Rect position, string text, GUIStyle style) => Labels.Add((position, text, style.fontSize, style.normal.background));
    private static void OnPicture(Rect screenRect) => Pictures.Add(screenRect);

    // What GUI.Label and Graphics.DrawTexture are handed is recorded through Harmony, since the stand-in draws nothing.
    [Fact]
    public void Ui_DrawsFillsFramesFittedTextPicturesAndOneClickButtons()
    {
        Play.NewGame();
        var h = new Harmony("pf-tests-ui");
        h.Patch(AccessTools.Method(typeof(GUI), nameof(GUI.Label), new[] { typeof(Rect), typeof(string), typeof(GUIStyle) }),
            prefix: new HarmonyMethod(typeof(KitJobTests), nameof(OnLabel)));
        h.Patch(AccessTools.Method(typeof(Graphics), nameof(Graphics.DrawTexture)), prefix: new HarmonyMethod(typeof(KitJobTests), nameof(OnPicture)));
        try
        {
            var r = new Rect(100, 100, 200, 40);
            var red = new Color(1, 0, 0, 1);
            var tex = new Texture2D(4, 4);
            Labels.Clear(); Pictures.Clear();
            StubEngine.BeginGUI();
            Ui.Fill(r, red);
            Ui.Fill(r, Color.clear);
            Ui.Frame(r, Color.white, 3);
            Ui.Text(new Rect(0, 0, 400, 30), "Short", 20, Color.white, wrap: false);
            Ui.Text(new Rect(0, 0, 60, 20), "A line far too long for its box", 20, Color.white, wrap: false);
            Ui.Image(r, tex);
            Ui.Picture(r, tex);
            StubEngine.EndGUI();
            // Eight labels: one for the red fill, none for the clear one, four frame edges, two
            // texts and the image; Picture goes through DrawTexture instead.
            Assert.Equal(8, Labels.Count);
            Assert.Equal((r, ""), (Labels[0].R, Labels[0].Text));
            Assert.Equal(red, Labels[0].Back.GetPixel(0, 0));
            // The edges are 3 thick: the bottom sits at y 100 + 40 - 3 = 137 and the right at x
            // 100 + 200 - 3 = 297.
            Assert.Equal(new[] { new Rect(100, 100, 200, 3), new Rect(100, 137, 200, 3), new Rect(100, 100, 3, 40), new Rect(297, 100, 3, 40) },
                Labels.Skip(1).Take(4).Select(l => l.R));
            Assert.Equal(Color.white, Labels[1].Back.GetPixel(1, 1));
            Assert.Equal(20, Labels[5].Size);
            // The long line shrinks to 11, which is 55% of 20 rounded down.
            Assert.Equal(11, Labels[6].Size);
            Assert.Same(tex, Labels[7].Back);
            Assert.Equal(new[] { r }, Pictures);

            // GUI y runs down from the top while the mouse's y runs up, so y is flipped to land on
            // r's centre.
            StubEngine.MousePosition = new Vector2(r.center.x, Screen.height - r.center.y);
            Play.Run("press Mouse0");
            StubEngine.BeginGUI();
            bool greyed = Ui.Button(r, "Greyed", enabled: false), first = Ui.Button(r, "Go"), second = Ui.Button(r, "Go");
            StubEngine.EndGUI();
            // The disabled button leaves the click, the first live button takes it, and the second
            // gets nothing.
            Assert.Equal((false, true, false), (greyed, first, second));
            Assert.Contains(StubEngine.Drawn, d => d.Text == "Go" && d.Color.Equals(Color.white));
        }
        finally { h.UnpatchAll("pf-tests-ui"); }
    }
}
