// FybCommon: the author's common layer, shared across the author's mods (each mod compiles its
// own copy). Shared holds what the author's mods ask of the co-op lobby.
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;

namespace FybCommon;

internal static class Shared
{
    /// <summary>The Steam id of the lobby we're in; 0 outside one.</summary>
    public static ulong LobbyId()
    {
        try { var l = Singleton<Lobby>.Instance; return l != null && l.IsInLobby ? l.LobbyID : 0UL; }
        catch { return 0UL; }
    }
}
