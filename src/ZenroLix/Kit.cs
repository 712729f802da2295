using MelonLoader;
using UnityEngine;

namespace ZenroLix;

/* WHAT THE KIT KNOWS OF THE MOD IT SERVES.
   Host.Init fills this in: the mod's log, the prefix on every name the kit
   registers for it, the stores its items are sold in unless an item names
   its own, and the kit's own setting, which lives in the mod's category. */
internal static class Kit
{
    public static MelonLogger.Instance Log;
    public static string Prefix = "";
    /// <summary>Never null: Registration walks it for every item without its own list.</summary>
    public static string[] Stores = new string[0];
    /// <summary>A dev key a mod may name for handing itself its items; KeyCode.None for none.</summary>
    public static KeyCode DevGiveKey = KeyCode.None;

    internal static MelonPreferences_Entry<float> PriceEntry;

    /// <summary>What every catalog price is multiplied by; 1 until the setting exists.</summary>
    public static float PriceMultiplier() => PriceEntry != null ? PriceEntry.Value : 1f;
}
