// Stand-in for S1API's items (builders that register into the game's registry), shops, icon
// rendering (plain: a blank sprite), map markers and cash.
using Il2CppScheduleOne;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI.Shop;
using Native = Il2CppScheduleOne.ItemFramework;
using Object = UnityEngine.Object;

namespace S1API.Items
{
    public enum ItemCategory { Product, Packaging, Growing, Tools, Furniture, Lighting, Cash, Consumable, Equipment, Ingredient, Decoration, Clothing }

    public class ItemDefinition
    {
        internal readonly Native.ItemDefinition S1ItemDefinition;
        internal ItemDefinition(Native.ItemDefinition def) { S1ItemDefinition = def; }
    }

    /// <summary>How an item behaves in the player's hands.</summary>
    public sealed class Equippable
    {
        public string ID { get; internal set; }
        public bool CanInteract { get; internal set; }
        public bool CanPickUp { get; internal set; }
    }

    public sealed class EquippableBuilder
    {
        private readonly Equippable _equippable = new Equippable();
        public EquippableBuilder CreateBasicEquippable(string id) { _equippable.ID = id; return this; }
        public EquippableBuilder WithInteraction(bool canInteract, bool canPickUp) { _equippable.CanInteract = canInteract; _equippable.CanPickUp = canPickUp; return this; }
        public Equippable Build() => _equippable;
    }

    public sealed class ItemDefinitionBuilder
    {
        private readonly Native.StorableItemDefinition _def = new Native.StorableItemDefinition();
        private Equippable _equippable;

        public ItemDefinitionBuilder WithBasicInfo(string id, string name, string description, ItemCategory category)
        { (_def.ID, _def.Name, _def.Description, _def.Category) = (id, name, description, (Native.EItemCategory)category); return this; }
        public ItemDefinitionBuilder WithPricing(float basePurchasePrice, float resellMultiplier)
        { (_def.BasePurchasePrice, _def.ResellMultiplier) = (basePurchasePrice, resellMultiplier); return this; }
        public ItemDefinitionBuilder WithStackLimit(int limit) { _def.StackLimit = limit; return this; }
        public ItemDefinitionBuilder WithIcon(Sprite icon) { _def.Icon = icon; return this; }
        public ItemDefinitionBuilder WithEquippable(Equippable equippable) { _equippable = equippable; return this; }

        /// <summary>Into the game's registry, and handed back.</summary>
        public Storable.StorableItemDefinition Build()
        {
            Registry.Instance.AddToRegistry(_def);
            return new Storable.StorableItemDefinition(_def, _equippable);
        }
    }

    public static class ItemCreator
    {
        public static ItemDefinitionBuilder CreateBuilder() => new ItemDefinitionBuilder();
        public static EquippableBuilder CreateEquippableBuilder() => new EquippableBuilder();
    }
}

namespace S1API.Items.Storable
{
    public sealed class StorableItemDefinition : ItemDefinition
    {
        public Equippable Equippable { get; }
        internal StorableItemDefinition(Native.StorableItemDefinition def, Equippable equippable) : base(def) { Equippable = equippable; }
    }
}

namespace S1API.Shops
{
    public static class ShopManager
    {
        public static Shop GetShopByName(string name)
        {
            foreach (var s in Object.FindObjectsOfType<ShopInterface>())
                if (string.Equals(s.ShopName, name, StringComparison.OrdinalIgnoreCase)) return new Shop(s);
            return null;
        }

        /// <summary>Every listing of the item takes its current icon.</summary>
        public static void RefreshItemIcon(string itemId)
        {
            var icon = Registry.GetItem(itemId)?.Icon;
            foreach (var s in Object.FindObjectsOfType<ShopInterface>())
                foreach (var l in s.Listings) if (l.Item?.ID == itemId) l.Icon = icon;
        }
    }

    public sealed class Shop
    {
        private readonly ShopInterface _shop;
        internal Shop(ShopInterface shop) { _shop = shop; }
        public bool HasItem(string itemId) => _shop.Listings.Any(l => l.Item?.ID == itemId);

        public void AddItem(Items.ItemDefinition item)
        {
            if (item.S1ItemDefinition is not Native.StorableItemDefinition s) throw new ArgumentException("only storable items are sold");
            _shop.Listings.Add(new ShopListing { Item = s, Icon = s.Icon });
        }
    }
}

namespace S1API.Rendering
{
    /// <summary>
    /// The target, orthographic, transparent and padding arguments are ignored here, while S1API
    /// renders the target object into the icon.
    /// </summary>
    public static class IconFactory
    {
        /// <summary>No renderer here: a blank sprite of that size.</summary>
        public static Sprite GenerateIconSprite(Transform target, int size, bool orthographic = false, bool transparent = true, float padding = 0.8f) =>
            Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }
}

namespace S1API.Map
{
    public sealed class MapPOIBuilder
    {
        private readonly string _id;
        private string _label;
        private Vector3 _position;

        public MapPOIBuilder(string id) { _id = id; }
        public MapPOIBuilder WithLabel(string label) { _label = label; return this; }
        public MapPOIBuilder WithPosition(Vector3 position) { _position = position; return this; }

        /// <summary>A marker on the game's map, in the current scene.</summary>
        public MapPOI Build()
        {
            var go = new GameObject("POI_" + _id);
            go.transform.position = _position;
            var poi = go.AddComponent<POI>();
            poi.MainText = _label ?? _id;
            return new MapPOI(poi);
        }
    }

    public sealed class MapPOI
    {
        private readonly POI _poi;
        internal MapPOI(POI poi) { _poi = poi; }
        public void Remove() { if (_poi != null) Object.Destroy(_poi.gameObject); }
    }
}

namespace S1API.Money
{
    public static class Money
    {
        public static float GetCashBalance() => global::Il2CppScheduleOne.Money.MoneyManager.Instance.cashBalance;
        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = true) =>
            global::Il2CppScheduleOne.Money.MoneyManager.Instance.ChangeCashBalance(amount, visualizeChange, playCashSound);
    }
}
