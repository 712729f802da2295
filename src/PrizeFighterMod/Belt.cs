using System;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;

namespace PrizeFighterMod;

// The championship belt, registered as a placeable catalog item that stands on the ground
// and can be put on show anywhere. It is not sold.
internal static class Belt
{
    public static void Register()
    {
        ZenroLix.Catalog.Add(new ZenroLix.ItemSpec
        {
            Id = FightCore.BeltId, Name = "Iron Bell Championship Belt",
            Description = "The Iron Bell championship belt, on its stand. You took it in the ring. Put it on show anywhere.",
            Price = 2500f, Kind = ZenroLix.PlaceKind.Ground, StackLimit = 5, NotSold = true,
            IconColor = new Color(0.85f, 0.65f, 0.15f),
            // its own belt-on-a-stand model, loaded from the embedded glTF file.
            BuildModel = () => ZenroLix.GltfLoader.LoadEmbedded("PF_BeltStand.glb", ZenroLix.Models.Root),
        });
    }

    // hand the belt to the player, straight into the inventory. true if there was room.
    public static bool Give()
    {
        // Any exception is only logged, and Give then returns false, so callers can't tell a
        // failure from a full inventory.
        try
        {
            var def = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(FightCore.BeltId);   // catalog'd above, so resolvable once the Registry is up
            var inv = PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
            var inst = def?.GetDefaultInstance(1);
            // Room is checked before adding, so a full inventory gets nothing. A missing
            // definition, instance or inventory also returns false.
            if (inst != null && inv != null && inv.CanItemFitInInventory(inst, 1))
            { inv.AddItemToInventory(inst); return true; }
        }
        catch (Exception e) { FightCore.Log?.Warning("Prize Fighter: couldn't hand over the belt (" + e.Message + ")."); }
        return false;
    }
}
