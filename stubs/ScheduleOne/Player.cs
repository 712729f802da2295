// Stand-in for the game's local player: Player with its health, crime record, movement, camera,
// inventory and first-person arms (ViewmodelAvatar), and the avatar rig a body carries.
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence.Datas;
using Il2CppScheduleOne.PlayerScripts.Health;

namespace Il2CppScheduleOne.AvatarFramework
{
    /// <summary>A body: the mixamo rig hangs under it.</summary>
    public class Avatar : MonoBehaviour { }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        public static Player Local;
        public string PlayerName = "Player";
        public PlayerHealth Health;
        public PlayerCrimeData CrimeData;
        public AvatarFramework.Avatar Avatar;
        public bool IsInVehicle, IsSkating, IsArrested;

        /// <summary>What a save keeps of the player, made through PlayerData's constructor.</summary>
        public PlayerData GetPlayerData() => new PlayerData(PlayerName, transform.position, transform.eulerAngles.y, true);
    }

    public class PlayerCrimeData : MonoBehaviour
    {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }
        public EPursuitLevel CurrentPursuitLevel;
        private float _lastCrime;

        /// <summary>A crime was reported: the police come after the player at least this hard.</summary>
        internal void RecordCrime(EPursuitLevel level)
        {
            _lastCrime = Time.time;
            if (level <= CurrentPursuitLevel) return;
            CurrentPursuitLevel = level;
            StubWorld.Log($"The police are after you ({level}).");
        }

        // A minute with no crime reported and the police lose the player.
        internal void Tick()
        {
            if (CurrentPursuitLevel == EPursuitLevel.None || Time.time - _lastCrime < 60f) return;
            CurrentPursuitLevel = EPursuitLevel.None;
            StubWorld.Log("The police have lost you.");
        }
    }

    public class PlayerMovement : PlayerSingleton<PlayerMovement>
    {
        public const float StaminaReserveMax = 100f;
        public float CurrentStaminaReserve { get; private set; } = StaminaReserveMax;
        public bool CanMove { get; set; } = true;

        public void SetStamina(float value, bool notify = true) => CurrentStaminaReserve = Mathf.Clamp(value, 0f, StaminaReserveMax);
        public void ChangeStamina(float change, bool notify = true) => SetStamina(CurrentStaminaReserve + change, notify);

        /// <summary>The player's feet put there, turned to the rotation's heading.</summary>
        public void Teleport(Vector3 position, Quaternion rotation, bool setRotation = true)
        {
            transform.position = position;
            if (setRotation) transform.rotation = Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
        }

        // Stamina comes back at 12.5 a second.
        internal void Tick(float dt) => ChangeStamina(12.5f * dt, false);
    }

    /// <summary>On the camera, a child of the player at eye height.</summary>
    public class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        public const float EyeHeight = 1.6f;
        public bool CanLook { get; private set; } = true;
        private bool _overridden;
        private readonly List<string> _ui = new List<string>();
        private Quaternion _look = Quaternion.identity;

        public int ActiveUIElementCount => _ui.Count;
        public void AddActiveUIElement(string name) { if (!_ui.Contains(name)) _ui.Add(name); }
        public void RemoveActiveUIElement(string name) => _ui.Remove(name);
        public void SetCanLook(bool canLook) => CanLook = canLook;
        public void FreeMouse() { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
        public void LockMouse() { Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false; }

        /// <summary>The camera held at a world pose until StopTransformOverride (no easing here).</summary>
        public void OverrideTransform(Vector3 worldPosition, Quaternion rotation, float lerpTime, bool keepParented = false)
        {
            if (!_overridden) _look = transform.localRotation;
            _overridden = true;
            transform.SetPositionAndRotation(worldPosition, rotation);
        }

        /// <summary>Back to the eyes; looking where it looked before, or on where the override pointed.</summary>
        public void StopTransformOverride(float lerpTime, bool reenableCameraLook = true, bool returnToOriginalRotation = true)
        {
            if (!_overridden) return;
            _overridden = false;
            var forward = transform.forward;
            transform.localPosition = new Vector3(0f, EyeHeight, 0f);
            if (returnToOriginalRotation) transform.localRotation = _look;
            else transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
            if (reenableCameraLook) CanLook = true;
        }
    }

    /// <summary>The hotbar: a few slots, one of which may be in the player's hands.</summary>
    public class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public const int SlotCount = 8;
        internal readonly ItemInstance[] Slots = new ItemInstance[SlotCount];
        private int _equipped = -1;

        public bool EquippingEnabled { get; private set; } = true;
        public bool isAnythingEquipped => _equipped >= 0 && Slots[_equipped] != null;

        public void SetEquippingEnabled(bool enabled) { EquippingEnabled = enabled; if (!enabled) Equip(null); }

        /// <summary>The slot holding this item into the hands; null empties them.</summary>
        public void Equip(ItemInstance item)
        {
            _equipped = item == null || !EquippingEnabled ? -1 : Array.IndexOf(Slots, item);
            if (item != null && _equipped >= 0) StubWorld.Log($"You hold {item.Definition.Name}.");
        }

        public bool CanItemFitInInventory(ItemInstance item, int quantity = 1) => item != null && SlotFor(item, quantity) >= 0;

        public void AddItemToInventory(ItemInstance item)
        {
            int i = item == null ? -1 : SlotFor(item, item.Quantity);
            if (i < 0) { StubWorld.Log("No room in your inventory."); return; }
            if (Slots[i] == null) Slots[i] = item;
            else Slots[i].Quantity += item.Quantity;
        }

        // A stack of the same item with room first, else the first empty slot; -1 when full.
        private int SlotFor(ItemInstance item, int quantity)
        {
            for (int i = 0; i < SlotCount; i++)
                if (Slots[i] != null && Slots[i].ID == item.ID && Slots[i].Quantity + quantity <= item.Definition.StackLimit) return i;
            return Array.IndexOf(Slots, null);
        }

        internal void Clear() { Array.Clear(Slots); _equipped = -1; }

        // Keys 1 to 8 take that slot's item in hand.
        internal void Tick()
        {
            for (int i = 0; i < SlotCount; i++)
                if (Input.GetKeyDown(KeyCode.Alpha1 + i) && Slots[i] != null) Equip(Slots[i]);
        }
    }

    /// <summary>The first-person arms, under the camera.</summary>
    public class ViewmodelAvatar : Singleton<ViewmodelAvatar>
    {
        public AvatarFramework.Avatar Avatar;
    }
}

namespace Il2CppScheduleOne.PlayerScripts.Health
{
    public class PlayerHealth : MonoBehaviour
    {
        public const float MaxHealth = 100f;
        public float CurrentHealth { get; private set; } = MaxHealth;
        public bool IsAlive { get; private set; } = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(float damage, bool flinch = true, bool playBloodMist = true)
        {
            if (!IsAlive) return;
            SetHealth(CurrentHealth - damage);
        }

        /// <summary>Clamped to 0..MaxHealth; at 0 the player dies.</summary>
        public void SetHealth(float health)
        {
            CurrentHealth = Mathf.Clamp(health, 0f, MaxHealth);
            if (CurrentHealth > 0f || !IsAlive) return;
            IsAlive = false;
            StubWorld.Log("You died.");
        }
    }
}
