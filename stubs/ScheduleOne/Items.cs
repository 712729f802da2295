// Stand-in for the game's items: the registry of item definitions, storable items with the model
// that sits on racks (StoredItem), item instances, and the shops that list them.
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Storage;

namespace Il2CppScheduleOne
{
    public class Registry : Singleton<Registry>
    {
        private readonly Dictionary<string, ItemDefinition> _items = new Dictionary<string, ItemDefinition>(StringComparer.OrdinalIgnoreCase);

        public static ItemDefinition GetItem(string id) =>
            id != null && Instance != null && Instance._items.TryGetValue(id, out var d) ? d : null;
        public static T GetItem<T>(string id) where T : ItemDefinition => GetItem(id) as T;
        public static bool ItemExists(string id) => GetItem(id) != null;

        public void AddToRegistry(ItemDefinition item) => _items[item.ID] = item;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public enum EItemCategory { Product, Packaging, Growing, Tools, Furniture, Lighting, Cash, Consumable, Equipment, Ingredient, Decoration, Clothing }

    public class ItemDefinition
    {
        public string ID, Name, Description;
        public EItemCategory Category;
        public int StackLimit = 10;
        public Sprite Icon;

        public ItemInstance GetDefaultInstance(int quantity = 1) => new ItemInstance(this, quantity);
    }

    public class StorableItemDefinition : ItemDefinition
    {
        public float BasePurchasePrice, ResellMultiplier = 0.5f;
        public bool RequiresLevelToPurchase = true;
        public Il2CppSystem.Collections.Generic.List<UI.Shop.ShopListing.CategoryInstance> ShopCategories = new();
        /// <summary>The model shown when the item sits on a rack.</summary>
        public StoredItem StoredItem;
    }

    public class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity;
        public string ID => Definition.ID;
        public ItemInstance(ItemDefinition definition, int quantity) { Definition = definition; Quantity = quantity; }
    }
}

namespace Il2CppScheduleOne.Storage
{
    /// <summary>One tile of a stored item's footprint on a rack's grid.</summary>
    public class CoordinateFootprintTilePair
    {
        public int X, Y;
    }

    public class StoredItem : MonoBehaviour
    {
        public Il2CppSystem.Collections.Generic.List<CoordinateFootprintTilePair> _coordinateFootprintTilePairs = new();
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public class ShopListing
    {
        public class CategoryInstance
        {
            public string Category;
        }

        public StorableItemDefinition Item;
        public Sprite Icon;
    }

    /// <summary>A shop in the world and what it sells.</summary>
    public class ShopInterface : MonoBehaviour
    {
        public string ShopName;
        public readonly List<ShopListing> Listings = new List<ShopListing>();
    }
}
