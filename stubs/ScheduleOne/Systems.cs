// Stand-in for the game's managers and small systems: saving and loading (SaveManager,
// LoadManager, PlayerData), notifications, the storage screen, the co-op lobby, cash, map
// markers and typing state; Steamworks' lobby owner; TextMeshPro's input field.
using System.Runtime.CompilerServices;
using System.Text.Json;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        /// <summary>True while a text box has the keys.</summary>
        public static bool IsTyping;
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class SaveManager : Singleton<SaveManager>
    {
        public const string PlayerFile = "Player.json";
        public UnityEvent onSaveStart = new UnityEvent();

        /// <summary>Tells everyone a save is starting, then writes the player into the save folder.</summary>
        public void Save()
        {
            var player = Player.Local;
            var folder = LoadManager.Instance?.LoadedGameFolderPath;
            if (player == null || folder == null || !LoadManager.Instance.IsGameLoaded) return;
            onSaveStart.Invoke();
            var data = player.GetPlayerData();
            var save = new PlayerSave
            {
                Position = new[] { data.Position.x, data.Position.y, data.Position.z },
                Rotation = data.Rotation,
                Health = player.Health.CurrentHealth,
                Cash = MoneyManager.Instance.cashBalance,
                Inventory = PlayerInventory.Instance.Slots.Select(s => s == null ? null : $"{s.ID}:{s.Quantity}").ToArray(),
            };
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, PlayerFile), JsonSerializer.Serialize(save, new JsonSerializerOptions { WriteIndented = true }));
            StubWorld.Log("Game saved.");
        }
    }

    /// <summary>The player as the save folder keeps it.</summary>
    internal sealed class PlayerSave
    {
        public float[] Position { get; set; }
        public float Rotation { get; set; }
        public float Health { get; set; } = 100f;
        public float Cash { get; set; }
        /// <summary>One entry a slot: "id:quantity", or null for an empty one.</summary>
        public string[] Inventory { get; set; }
    }

    public class LoadManager : Singleton<LoadManager>
    {
        public string LoadedGameFolderPath;
        public bool IsGameLoaded;
    }
}

namespace Il2CppScheduleOne.Persistence.Datas
{
    public class PlayerData
    {
        public string PlayerCode;
        public Vector3 Position;
        public float Rotation;
        public bool IntroCompleted;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlayerData(string playerCode, Vector3 playerPos, float playerRot, bool introCompleted)
        {
            PlayerCode = playerCode;
            Position = playerPos;
            Rotation = playerRot;
            IntroCompleted = introCompleted;
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : Singleton<NotificationsManager>
    {
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) =>
            StubWorld.Notify(title, subtitle);
    }

    /// <summary>The screen every container is shown through: a grid of slots and a close button.</summary>
    public class StorageMenu : Singleton<StorageMenu>
    {
        private const string UiName = "StorageMenu";
        public GridLayoutGroup SlotGridLayout;
        public RectTransform CloseButtonContainer;
        public bool IsOpen { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(string title, string subtitle)
        {
            IsOpen = true;
            var cam = PlayerCamera.Instance;
            if (cam != null) { cam.AddActiveUIElement(UiName); cam.FreeMouse(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close() => CloseMenu();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseMenu()
        {
            if (!IsOpen) return;
            IsOpen = false;
            var cam = PlayerCamera.Instance;
            if (cam != null) { cam.RemoveActiveUIElement(UiName); cam.LockMouse(); }
        }
    }
}

namespace Il2CppScheduleOne.Networking
{
    /// <summary>The co-op lobby: none when playing alone (then this player hosts).</summary>
    public class Lobby : Singleton<Lobby>
    {
        /// <summary>This player's Steam id.</summary>
        public const ulong LocalSteamId = 76561198000000001UL;
        internal ulong OwnerId;
        public ulong LobbyID { get; internal set; }
        public bool IsInLobby => LobbyID != 0;
        public bool IsHost => !IsInLobby || OwnerId == LocalSteamId;
    }
}

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager : Singleton<MoneyManager>
    {
        public float cashBalance { get; internal set; }

        /// <summary>Cash in hand never goes below zero.</summary>
        public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = true)
        {
            cashBalance = Mathf.Max(0f, cashBalance + change);
            if (visualizeChange) StubWorld.Log($"Cash {change:+0.##;-0.##}: ${cashBalance:0.##}.");
        }
    }
}

namespace Il2CppScheduleOne.Map
{
    /// <summary>A marker on the phone's map.</summary>
    public class POI : MonoBehaviour
    {
        public string MainText;
    }
}

namespace Il2CppSteamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public static class SteamMatchmaking
    {
        /// <summary>The lobby's owner; 0 for a lobby this player isn't in.</summary>
        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            var lobby = Singleton<Lobby>.Instance;
            return new CSteamID(lobby != null && lobby.IsInLobby && lobby.LobbyID == steamIDLobby.m_SteamID ? lobby.OwnerId : 0UL);
        }
    }
}

namespace Il2CppTMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public bool isFocused { get; set; }
    }
}

namespace Il2Cpp
{
    /// <summary>The game's types outside any namespace land here; none of them is called.</summary>
    public static class GlobalNamespace { }
}
