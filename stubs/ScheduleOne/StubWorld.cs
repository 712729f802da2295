// Stand-in for the game itself, the part the start drives: boots the persistent managers and the
// main menu, builds the game scene from a save folder (the community center on the map, the local
// player, the NPCs), runs each frame's game logic, saves, and answers the start's console.
using System.Reflection;
using System.Text.Json;
using Il2CppScheduleOne.AvatarFramework;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Responses;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.Storage;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne
{
    /// <summary>
    /// Boot runs once, guarded by the managers object, and must come before LoadGame, which relies
    /// on the Lobby, Registry, MoneyManager and LoadManager singletons that Boot registers along
    /// with seven storable items. LoadGame reads the player file as JSON and starts a new game near
    /// the door when the file is missing or unreadable. It then builds the Main scene with the
    /// player, one local NPC and the NPCs that S1API spawns through reflection, and restores
    /// position, health, cash and inventory entries written as an id or id:quantity, where the
    /// quantity is 1 when absent or unparsable. The static Npcs list, filled by SpawnNpc and
    /// cleared by UnloadGame, is what Tick walks each frame, dropping null entries, and what Status
    /// reports within 12 metres. The lobby owner set by JoinAsGuest is read only at the next
    /// LoadGame, and most other console methods return early when there is no player.
    /// </summary>
    public static class StubWorld
    {
        /// <summary>A notification's title and text, as NotificationsManager shows it.</summary>
        public static event Action<string, string> Notified;
        internal static readonly List<NPC> Npcs = new List<NPC>();
        // The community center's glass door, and where a new game starts: a few metres out from it.
        private static readonly Vector3 DoorAt = new Vector3(-146.7f, -3.9f, 80.9f);
        private static readonly Vector3 NewGameAt = DoorAt + new Vector3(0f, 0f, -3f);
        private static GameObject _managers;
        private static Sprite _blankIcon;
        private static ulong _guestOf;

        internal static void Log(string line) => Console.Out.WriteLine("[Game] " + line);
        internal static void Notify(string title, string text) => Notified?.Invoke(title, text);

        /// <summary>The game's persistent managers and items, then the main menu.</summary>
        public static void Boot()
        {
            if (_managers != null) return;
            _managers = new GameObject("@Managers");
            Object.DontDestroyOnLoad(_managers);
            Singleton<Registry>.Instance = _managers.AddComponent<Registry>();
            Singleton<SaveManager>.Instance = _managers.AddComponent<SaveManager>();
            Singleton<LoadManager>.Instance = _managers.AddComponent<LoadManager>();
            Singleton<NotificationsManager>.Instance = _managers.AddComponent<NotificationsManager>();
            Singleton<Lobby>.Instance = _managers.AddComponent<Lobby>();
            Singleton<MoneyManager>.Instance = _managers.AddComponent<MoneyManager>();

            var menu = Child(_managers, "StorageMenu").AddComponent<StorageMenu>();
            Singleton<StorageMenu>.Instance = menu;
            menu.SlotGridLayout = Child(menu.gameObject, "SlotGrid").AddComponent<GridLayoutGroup>();
            menu.SlotGridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            menu.SlotGridLayout.constraintCount = 4;
            menu.CloseButtonContainer = Child(menu.gameObject, "CloseButtonContainer").AddComponent<RectTransform>();

            _blankIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            Item("grandfatherclock", "Grandfather Clock", EItemCategory.Furniture, 1);
            Item("largestoragerack", "Large Storage Rack", EItemCategory.Furniture, 1).ShopCategories
                .Add(new ShopListing.CategoryInstance { Category = "Furniture" });
            Item("paracetamol", "Paracetamol", EItemCategory.Consumable, 10);
            Item("flumedicine", "Flu Medicine", EItemCategory.Consumable, 10);
            Item("cuke", "Cuke", EItemCategory.Consumable, 20);
            Item("energydrink", "Energy Drink", EItemCategory.Consumable, 20);
            Item("baggie", "Baggie", EItemCategory.Packaging, 20);
            StubEngine.LoadScene("Menu");
        }

        // A storable item with its rack model (one footprint tile), registered.
        private static StorableItemDefinition Item(string id, string name, EItemCategory category, int stack)
        {
            var stored = Child(_managers, id + "_Stored");
            stored.SetActive(false);
            var def = new StorableItemDefinition { ID = id, Name = name, Category = category, StackLimit = stack, Icon = _blankIcon, StoredItem = stored.AddComponent<StoredItem>() };
            def.StoredItem._coordinateFootprintTilePairs.Add(new CoordinateFootprintTilePair());
            Registry.Instance.AddToRegistry(def);
            return def;
        }

        /// <summary>Scene "Main" from the save folder (a new game where it has no player), with the
        /// mods' NPCs spawned through S1API.</summary>
        public static void LoadGame(string saveDir)
        {
            if (Player.Local != null) UnloadGame();
            PlayerSave save = null;
            var file = Path.Combine(saveDir, SaveManager.PlayerFile);
            if (File.Exists(file))
                try { save = JsonSerializer.Deserialize<PlayerSave>(File.ReadAllText(file)); }
                catch (Exception e) { Log($"The save couldn't be read ({e.Message}); starting a new game."); }

            StubEngine.UnloadScene("Menu");
            SceneManager.SetActiveScene(SceneManager.CreateScene("Main"));
            var lobby = Lobby.Instance;
            lobby.OwnerId = _guestOf;
            lobby.LobbyID = _guestOf == 0 ? 0UL : 109775240000000000UL + _guestOf % 1000000000UL;

            var map = new GameObject("Map");
            var center = Child(Child(Child(map, "Hyland Point"), "Region_Westville"), "Community center");
            center.transform.position = DoorAt + new Vector3(0f, 0f, 7.5f);
            Box(center, "Building", new Vector3(0f, 3f, 0f), new Vector3(18f, 6f, 15f));
            Box(center, "Metal Glass Door", new Vector3(0f, 1.2f, -7.5f), new Vector3(1.8f, 2.4f, 0.1f));
            Child(map, "Hardware Store").AddComponent<ShopInterface>().ShopName = "Hardware Store";

            var player = BuildPlayer();
            var pos = save?.Position is { Length: 3 } p ? new Vector3(p[0], p[1], p[2]) : NewGameAt;
            player.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, save?.Rotation ?? 0f, 0f));
            player.Health.SetHealth(save?.Health ?? PlayerHealth.MaxHealth);
            MoneyManager.Instance.cashBalance = save?.Cash ?? 0f;
            var slots = PlayerInventory.Instance.Slots;
            for (int i = 0; i < slots.Length && save?.Inventory != null && i < save.Inventory.Length; i++)
            {
                var entry = save.Inventory[i]?.Split(':');
                if (entry == null) continue;
                var def = Registry.GetItem(entry[0]);
                if (def == null) { Log($"The save's item '{entry[0]}' isn't in the registry; dropped."); continue; }
                slots[i] = def.GetDefaultInstance(entry.Length > 1 && int.TryParse(entry[1], out var q) ? q : 1);
            }

            SpawnNpc("westville_local", "Kyle", "Cooper", DoorAt + new Vector3(-4f, 0f, -3f));
            try { Type.GetType("S1API.Entities.NPC, S1API")?.GetMethod("SpawnAll", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null); }
            catch (TargetInvocationException e) { Log("The mods' NPCs couldn't spawn: " + e.InnerException?.Message); }

            LoadManager.Instance.LoadedGameFolderPath = saveDir;
            LoadManager.Instance.IsGameLoaded = true;
            PlayerCamera.Instance.LockMouse();
            StubEngine.LoadScene("Main");
            Log((save == null ? "New game" : "Loaded the save") + $" in {saveDir}" + (_guestOf != 0 ? $", as a guest in {_guestOf}'s lobby." : "."));
        }

        private static Player BuildPlayer()
        {
            var go = new GameObject("Player");
            var player = Player.Local = go.AddComponent<Player>();
            player.Health = go.AddComponent<PlayerHealth>();
            player.CrimeData = go.AddComponent<PlayerCrimeData>();
            PlayerSingleton<PlayerMovement>.Instance = go.AddComponent<PlayerMovement>();
            PlayerSingleton<PlayerInventory>.Instance = go.AddComponent<PlayerInventory>();
            go.AddComponent<PunchController>();
            player.Avatar = Rig(go, Vector3.zero);
            var cam = Child(go, "PlayerCamera");
            cam.transform.localPosition = new Vector3(0f, PlayerCamera.EyeHeight, 0f);
            PlayerSingleton<PlayerCamera>.Instance = cam.AddComponent<PlayerCamera>();
            var vm = Singleton<ViewmodelAvatar>.Instance = Child(cam, "Viewmodel").AddComponent<ViewmodelAvatar>();
            vm.Avatar = Rig(vm.gameObject, new Vector3(0f, -1.45f, 0.3f));
            return player;
        }

        /// <summary>A game NPC in the scene: its root named by the id, its parts, its rig.</summary>
        public static NPC SpawnNpc(string id, string firstName, string lastName, Vector3 position)
        {
            var go = new GameObject(id);
            go.transform.position = position;
            var npc = go.AddComponent<NPC>();
            (npc.ID, npc.FirstName, npc.LastName) = (id, firstName, lastName);
            npc.Health = go.AddComponent<NPCHealth>();
            npc.Health._npc = npc;
            npc.Movement = go.AddComponent<NPCMovement>();
            npc.Movement._agent = go.AddComponent<NavMeshAgent>();
            npc.Behaviour = go.AddComponent<NPCBehaviour>();
            npc.Behaviour.CombatBehaviour = go.AddComponent<CombatBehaviour>();
            var responses = go.AddComponent<NPCResponses_Civilian>();
            responses._npc_k__BackingField = npc;
            npc.Responses = responses;
            var cap = go.AddComponent<CapsuleCollider>();
            (cap.center, cap.height, cap.radius) = (new Vector3(0f, 0.9f, 0f), 1.8f, 0.3f);
            Rig(go, Vector3.zero);
            Npcs.Add(npc);
            return npc;
        }

        // A mixamo rig: hips, and each side's arm, hand, middle finger and thumb; the bodies are
        // kinematic while the owner stands; one skinned renderer.
        private static Avatar Rig(GameObject owner, Vector3 at)
        {
            var root = Child(owner, "Avatar");
            root.transform.localPosition = at;
            Child(root, "Body").AddComponent<SkinnedMeshRenderer>();
            var hips = Bone(root, "mixamorig:Hips", new Vector3(0f, 1f, 0f));
            foreach (var (side, x) in new[] { ("Right", 1f), ("Left", -1f) })
            {
                var arm = Bone(hips, $"mixamorig:{side}Arm", new Vector3(0.2f * x, 0.4f, 0f));
                var hand = Bone(arm, $"mixamorig:{side}Hand", new Vector3(0.5f * x, 0f, 0f));
                Bone(hand, $"mixamorig:{side}HandMiddle1", new Vector3(0.1f * x, 0f, 0f));
                Bone(hand, $"mixamorig:{side}HandThumb1", new Vector3(0.03f * x, -0.02f, 0.04f));
            }
            return root.AddComponent<Avatar>();
        }

        private static GameObject Bone(GameObject parent, string name, Vector3 at)
        {
            var bone = Child(parent, name);
            bone.transform.localPosition = at;
            bone.AddComponent<Rigidbody>().isKinematic = true;
            return bone;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static void Box(GameObject parent, string name, Vector3 at, Vector3 size)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = at;
            go.transform.localScale = size;
        }

        /// <summary>Back to the main menu; the game scene's objects go with it.</summary>
        public static void UnloadGame()
        {
            if (LoadManager.Instance != null) LoadManager.Instance.IsGameLoaded = false;
            StubEngine.UnloadScene("Main");
            Player.Local = null;
            PlayerSingleton<PlayerMovement>.Instance = null;
            PlayerSingleton<PlayerInventory>.Instance = null;
            PlayerSingleton<PlayerCamera>.Instance = null;
            Singleton<ViewmodelAvatar>.Instance = null;
            Npcs.Clear();
            GameInput.IsTyping = false;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            StubEngine.LoadScene("Menu");
        }

        /// <summary>One frame of the game, after the input is set and before the mods' OnUpdate.</summary>
        public static void Tick(float dt)
        {
            var player = Player.Local;
            if (player == null) return;
            var inv = PlayerInventory.Instance;
            inv.Tick();
            player.GetComponent<PunchController>().Tick(player, PlayerCamera.Instance, inv, dt);
            foreach (var npc in Npcs.ToArray())
            {
                if (npc == null) { Npcs.Remove(npc); continue; }
                npc.Behaviour.CombatBehaviour.Tick(dt);
                npc.Movement.Tick(dt);
            }
            PlayerMovement.Instance.Tick(dt);
            player.CrimeData.Tick();
        }

        public static void Save() => SaveManager.Instance?.Save();

        public static void SetCash(float cash)
        {
            if (MoneyManager.Instance == null) return;
            MoneyManager.Instance.cashBalance = Mathf.Max(0f, cash);
            Log($"Cash set to ${MoneyManager.Instance.cashBalance:0.##}.");
        }

        /// <summary>Every empty slot gets a cuke.</summary>
        public static void FillInventory()
        {
            var inv = PlayerInventory.Instance;
            if (inv == null) return;
            for (int i = 0; i < inv.Slots.Length; i++) inv.Slots[i] ??= Registry.GetItem("cuke").GetDefaultInstance(1);
        }

        public static void EmptyInventory() => PlayerInventory.Instance?.Clear();

        /// <summary>From the next load, a guest in the lobby this Steam id owns; 0 hosts again.</summary>
        public static void JoinAsGuest(ulong ownerSteamId)
        {
            _guestOf = ownerSteamId;
            Log(ownerSteamId == 0 ? "The next load hosts." : $"The next load joins {ownerSteamId}'s lobby as a guest.");
        }

        /// <summary>The player's feet there, unless the game has them held still.</summary>
        public static void PutPlayer(Vector3 feet)
        {
            if (Player.Local == null) return;
            if (!PlayerMovement.Instance.CanMove) { Log("You can't move right now."); return; }
            Player.Local.transform.position = feet;
        }

        /// <summary>Turns the player, and tilts the camera, to face the point.</summary>
        public static void LookAt(Vector3 point)
        {
            var cam = PlayerCamera.Instance;
            if (Player.Local == null || cam == null) return;
            if (!cam.CanLook) { Log("You can't look around right now."); return; }
            var look = Quaternion.LookRotation(point - cam.transform.position).eulerAngles;
            Player.Local.transform.rotation = Quaternion.Euler(0f, look.y, 0f);
            cam.transform.localRotation = Quaternion.Euler(look.x, 0f, 0f);
        }

        private static string Describe(NPC n)
        {
            var at = n.transform.position;
            var state = n.Health.IsDead ? "dead" : n.Health.IsKnockedOut ? "knocked out" : $"health {n.Health.Health:0}/{n.Health.MaxHealth:0}";
            return $"{n.fullName} at ({at.x:0.0}, {at.y:0.0}, {at.z:0.0}), {state}";
        }

        /// <summary>Position, health, cash, inventory, scene and the rest, one a line.</summary>
        public static string Status()
        {
            var scene = SceneManager.GetActiveScene().name;
            var p = Player.Local;
            if (p == null) return $"  scene: {scene} (not in a game)";
            var inv = PlayerInventory.Instance;
            var items = inv.Slots.Select((s, i) => s == null ? null : $"{i + 1}: {s.Definition.Name} ({s.ID}) x{s.Quantity}").Where(s => s != null).ToList();
            var pos = p.transform.position;
            var lobby = Lobby.Instance;
            return string.Join("\n", new[]
            {
                $"  scene: {scene}",
                $"  position: ({pos.x:0.0}, {pos.y:0.0}, {pos.z:0.0}), facing {p.transform.eulerAngles.y:0}",
                $"  health: {p.Health.CurrentHealth:0.#}/{PlayerHealth.MaxHealth:0}{(p.Health.IsAlive ? "" : " (dead)")}, stamina {PlayerMovement.Instance.CurrentStaminaReserve:0}",
                $"  cash: ${MoneyManager.Instance.cashBalance:0.##}",
                $"  inventory: {(items.Count == 0 ? "empty" : string.Join(", ", items))}{(inv.isAnythingEquipped ? " (holding one)" : "")}",
                $"  police: {p.CrimeData.CurrentPursuitLevel}",
                $"  people near: {string.Join(", ", Npcs.Where(n => n != null && n.isVisible && Vector3.Distance(n.transform.position, pos) < 12f).Select(Describe).DefaultIfEmpty("none"))}",
                $"  map markers: {string.Join(", ", Object.FindObjectsOfType<POI>().Select(m => m.MainText).DefaultIfEmpty("none"))}",
                $"  lobby: {(lobby.IsInLobby ? (lobby.IsHost ? "host" : $"guest of {lobby.OwnerId}") : "none (playing alone)")}",
            });
        }
    }
}
