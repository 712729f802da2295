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
}
