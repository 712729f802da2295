// FybCommon: the author's common layer, shared across the author's mods (each mod compiles its
// own copy). Keys is the key suppression they all honour; FybLink passes it on to the copies in
// the other mods loaded beside this one.
using System.Reflection;

namespace FybCommon;

/* While Suppressed, FortifyApi.KeyDown and KeyHeld answer false, so keys
   typed into one mod's box don't work another's controls. */
internal static class Keys
{
    public static bool Suppressed;
}

/* The other loaded mods that carry their own copy of FybCommon, found by
   their FybCommon.Keys type, and told when the suppression changes. */
internal static class FybLink
{
    public static bool Present => Others().Count > 0;

    public static void Suppress(bool on)
    {
        foreach (var t in Others())
        {
            try
            {
                // A field in this copy; another version may have made it a property.
                var f = t.GetField("Suppressed", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) f.SetValue(null, on);
                else t.GetProperty("Suppressed", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, on);
            }
            catch { }
        }
    }

    // Looked up on each call, so a mod loaded later is found too.
    private static List<Type> Others()
    {
        var found = new List<Type>();
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (a == typeof(Keys).Assembly) continue;
            try { var t = a.GetType("FybCommon.Keys", false); if (t != null) found.Add(t); } catch { }
        }
        return found;
    }
}
