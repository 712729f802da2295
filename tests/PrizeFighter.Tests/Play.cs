using System.Text;
using Game;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrizeFighter.Tests;

/// <summary>
/// The start, driven as a player would: one session for the whole run (the game's state is
/// static), started once in a fresh save and UserData folder, its printed lines captured.
/// </summary>
internal static class Play
{
    private static readonly StringBuilder Out = new();
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "pf-tests-" + Environment.ProcessId);

    static Play()
    {
        Console.SetOut(new StringWriter(Out));
        Session.Start(Path.Combine(Dir, "Save"), Path.Combine(Dir, "UserData"));
    }

    /// <summary>Runs the command lines and returns what they printed.</summary>
    public static string Run(params string[] lines)
    {
        int from;
        lock (Out) from = Out.Length;
        foreach (var l in lines) Session.Run(l);
        lock (Out) return Out.ToString(from, Out.Length - from);
    }

    /// <summary>Everything printed since the session started.</summary>
    public static string All { get { lock (Out) return Out.ToString(); } }

    public static List<string> Screen() => Session.Screen();

    /// <summary>A new game in an empty save folder: no career, the player near the club's door.</summary>
    public static string NewGame()
    {
        var save = Path.Combine(Dir, "Save");
        if (Directory.Exists(save)) Directory.Delete(save, true);
        return Run("guest 0", "load", "wait 0.2");
    }

    /// <summary>Facing the club's door from the new game's spot, E, and the fade in and out.</summary>
    public static string GoIn() => Run("at -146.7 -3.9 77.9", "look -146.7 -2.7 80.9", "wait 0.1", "press E", "wait 2");

    /// <summary>Inside, at Sal's desk and facing him, E: the menu is open.</summary>
    public static string TalkToSal() => Run("at -151.6 520.1 62.8", "look -151.6 521.4 60.8", "wait 0.1", "press E", "wait 0.1");

    /// <summary>A new game, in the club, with cash, signed up at Sal's desk, the menu still open.</summary>
    public static string SignedUp()
    {
        NewGame();
        GoIn();
        return Run("cash 500") + TalkToSal() + Run("click Sign up ($100)", "wait 0.1");
    }

    /// <summary>Fight now from the open menu, and through the announcements to round one.</summary>
    public static string FightNow() => Run("click Fight now", "wait 17");

    /// <summary>True when a line on the last frame's screen holds the text.</summary>
    public static bool OnScreen(string text) => Screen().Exists(l => l.Contains(text));
}
