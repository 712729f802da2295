using UnityEngine;

namespace ZenroLix;

/* THE ITEMS A MOD ADDS TO THE GAME.
   A mod lists its items here when it starts; Registration turns each into
   one of the game's items once the game's registry is ready. Models are
   built then too, not at start, since the engine may not be ready earlier. */
internal static class Catalog
{
    public static readonly List<ItemSpec> Items = new List<ItemSpec>();

    public static void Add(ItemSpec spec) { Items.Add(spec); }

    // Each item's template, from its BuildModel, made once. One that fails is
    // logged and left without a template; the others are still built.
    public static void BuildTemplates()
    {
        foreach (ItemSpec spec in Items)
        {
            // A template Unity has since destroyed compares null and is built again.
            if (spec.Template != null || spec.BuildModel == null) continue;
            try { spec.Template = spec.BuildModel(); }
            catch (Exception e) { Kit.Log?.Warning($"No model for {spec.Name} ({e.Message})."); }
        }
    }
}

/* One item of the catalog, as a mod describes it. */
internal sealed class ItemSpec
{
    public string Id, Name, Description;
    public float Price;
    public PlaceKind Kind;
    public int StackLimit = 1;
    public bool NotSold, SoldWithFyb;
    /// <summary>Where it is sold; null for the mod's default stores (Kit.Stores).</summary>
    public string[] Stores;
    /// <summary>The plain icon it shows until its model has been rendered into one.</summary>
    public Color IconColor = Color.gray;
    /// <summary>Builds the item's model (its template); IconModel, where set, builds the one its icon is rendered from.</summary>
    public Func<GameObject> BuildModel, IconModel;
    public GameObject Template;
}

/* Where an item stands when it is put down. */
internal enum PlaceKind { Ground }
