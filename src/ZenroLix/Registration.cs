/*
 * Registers the catalog's furniture items with the game once its item registry is ready, then
 * adjusts their shop data, puts them on sale and replaces their flat-color icons with rendered
 * ones. TryRegister and TryAddToShops are meant to be polled, each throttled by unscaled time, and
 * both rely on Definitions, which is filled once by TryRegister. TryAddToShops does nothing until
 * registration has succeeded, and ResetForNewScene clears only its shop progress so a new scene's
 * shops get filled again. RenderIcons is a separate coroutine that writes icons into the
 * registry's definitions.
 */
using S1API.Entities;
using S1API.Items;
using S1API.Items.Storable;
using S1API.Shops;
using S1API.Rendering;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using SRegistry = Il2CppScheduleOne.Registry;

namespace ZenroLix;

internal static class Registration
{
    public static bool Registered { get { return _registered; } }
    private static bool _registered, _shopsDone, _iconsRendered;
    private static int _shopAttempts;
    private static bool _shopsWarned;
    private static float _nextAttempt;
    private static float _nextShopAttempt;
    private static Il2CppScheduleOne.Storage.StoredItem _storedFallback;
    /// <summary>
    /// Created definitions keyed by catalog id, ignoring case; shop and icon steps look items up
    /// through these keys.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, ItemDefinition> Definitions =
        new System.Collections.Generic.Dictionary<string, ItemDefinition>(System.StringComparer.OrdinalIgnoreCase);

    public static bool TryRegister()
    {
        if (_registered) return true;
        if (Time.unscaledTime < _nextAttempt) return false;
        // The next time is set before any check, so a failed readiness check also waits a full
        // second before trying again.
        _nextAttempt = Time.unscaledTime + 1f;
        try
        {
            // Readiness means the registry exists and already knows a base-game item; any
            // exception counts as not ready yet.
            if (!Singleton<SRegistry>.InstanceExists || !SRegistry.ItemExists("grandfatherclock")) return false;
        }
        catch { return false; }

        Catalog.BuildTemplates();

        int made = 0;
        foreach (ItemSpec spec in Catalog.Items)
        {
            try
            {
                Equippable eq = ItemCreator.CreateEquippableBuilder().CreateBasicEquippable(Kit.Prefix + "Equippable_" + spec.Id).WithInteraction(true, true).Build();
                // The multiplier is clamped at zero, so a price of 100 with multiplier 1.5 gives
                // 150, and a negative multiplier gives 0.
                StorableItemDefinition def = ItemCreator.CreateBuilder()
                    .WithBasicInfo(spec.Id, spec.Name, spec.Description, S1API.Items.ItemCategory.Furniture)
                    .WithPricing(spec.Price * Mathf.Max(0f, Kit.PriceMultiplier()), 0.5f)
                    .WithStackLimit(spec.StackLimit)
                    .WithIcon(Models.FallbackIcon(spec.IconColor))
                    .WithEquippable(eq)
                    .Build();
                // A failed item is logged and skipped, so made counts only the definitions
                // actually built.
                if (def != null) { Definitions[spec.Id] = def; made++; }
            }
            catch (System.Exception e) { Kit.Log?.Error("Couldn't create '" + spec.Name + "': " + e.Message); }
        }

        FixShopSettings();
        // Set even when made is 0; registration is not retried, and TryAddToShops then stops on
        // the empty Definitions.
        _registered = true;
        Kit.Log?.Msg($"Registered {made} item(s).");
        return true;
    }

    /// <summary>
    /// Copies the storage rack's shop categories onto each of our items when the rack has any,
    /// drops the level requirement, and borrows a stored model where ours has no footprint.
    /// </summary>
    private static void FixShopSettings()
    {
        Il2CppSystem.Collections.Generic.List<Il2CppScheduleOne.UI.Shop.ShopListing.CategoryInstance> reference = null;
        try
        {
            var rack = SRegistry.GetItem<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>("largestoragerack");
            if (rack != null && rack.ShopCategories != null && rack.ShopCategories.Count > 0)
                reference = rack.ShopCategories;
        }
        catch { }

        foreach (string itemId in Definitions.Keys)
        {
            try
            {
                var item = SRegistry.GetItem<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>(itemId);
                if (item == null) continue;
                item.RequiresLevelToPurchase = false;
                if (reference != null) item.ShopCategories = reference;
                if (BadStored(item.StoredItem))
                {
                    var borrowed = StoredFallback();
                    if (borrowed != null) item.StoredItem = borrowed;
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// A stored model is unusable when it is missing, has no footprint tile pairs, or throws while
    /// being read.
    /// </summary>
    private static bool BadStored(Il2CppScheduleOne.Storage.StoredItem s)
    {
        if (s == null) return true;
        try { var pairs = s._coordinateFootprintTilePairs; return pairs == null || pairs.Count == 0; }
        catch { return true; }
    }

    internal static Il2CppScheduleOne.Storage.StoredItem StoredFallback()
    {
        // The first usable model found is cached; while none is found, each call searches again
        // and logs the warning again.
        if (_storedFallback != null) return _storedFallback;
        foreach (string id in new[] { "paracetamol", "flumedicine", "cuke", "energydrink", "baggie" })
        {
            try
            {
                var item = SRegistry.GetItem<Il2CppScheduleOne.ItemFramework.StorableItemDefinition>(id);
                if (item != null && !BadStored(item.StoredItem)) { _storedFallback = item.StoredItem; break; }
            }
            catch { }
        }
        if (_storedFallback == null) Kit.Log?.Warning("No stored model found for storage racks; our items may not show on racks.");
        return _storedFallback;
    }

    internal static void RefreshShopCache()
    {
        try
        {
            // The cache method is looked up by reflection and invoked only if it exists; any
            // failure is ignored.
            typeof(ShopManager).GetMethod("InvalidateCache",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                ?.Invoke(null, null);
        }
        catch { }
    }

    /// <summary>
    /// Leaves _registered and _nextShopAttempt alone, so definitions persist across scenes.
    /// </summary>
    public static void ResetForNewScene()
    {
        _shopsDone = false;
        _shopAttempts = 0;
        _shopsWarned = false;
    }

    public static void TryAddToShops(bool onlyWithFyb = false)
    {
        if (_shopsDone || !_registered || Definitions.Count == 0) return;
        if (Time.unscaledTime < _nextShopAttempt) return;
        // At most one attempt every two seconds of unscaled time.
        _nextShopAttempt = Time.unscaledTime + 2f;

        _shopAttempts++;

        var stores = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (ItemSpec s in Catalog.Items)
        {
            if (s.NotSold) continue;
            if (onlyWithFyb && !s.SoldWithFyb) continue;
            // An item with no store list of its own uses Kit.Stores.
            foreach (string store in (s.Stores ?? Kit.Stores)) stores.Add(store);
        }
        // With nothing to sell there is nothing to wait for.
        if (stores.Count == 0) { _shopsDone = true; return; }

        int found = 0;
        var added = new System.Collections.Generic.List<string>();
        bool refreshed = false;
        foreach (string shop in stores)
        {
            Shop s = null;
            try
            {
                s = ShopManager.GetShopByName(shop);
                // The shop cache is refreshed at most once per attempt, on the first shop not
                // found.
                if (s == null && !refreshed) { refreshed = true; RefreshShopCache(); s = ShopManager.GetShopByName(shop); }
            }
            catch { }

            if (s != null)
            {
                found++;
                added.Add(shop);
                foreach (ItemSpec spec in Catalog.Items)
                {
                    if (spec.NotSold) continue;
                    if (onlyWithFyb && !spec.SoldWithFyb) continue;
                    if (Array.IndexOf(spec.Stores ?? Kit.Stores, shop) < 0) continue;
                    if (!Definitions.TryGetValue(spec.Id, out ItemDefinition def)) continue;
                    // Checking HasItem first keeps retries from adding an item twice to a shop
                    // that already took it.
                    try { if (!s.HasItem(spec.Id)) s.AddItem(def); }
                    catch (System.Exception e) { Kit.Log?.Warning($"Couldn't add {spec.Name} to {shop}: {e.Message}"); }
                }
            }
        }

        // Finishes only when every wanted store was found in this one attempt.
        if (found == stores.Count) { _shopsDone = true; Kit.Log?.Msg("For sale at " + string.Join(" and ", added) + "."); return; }

        // After 150 attempts (at least 300 seconds at the two-second spacing) retries slow to
        // every ten seconds and the missing shops are warned about once.
        if (_shopAttempts <= 150) return;
        _nextShopAttempt = Time.unscaledTime + 10f;
        if (_shopsWarned) return;
        _shopsWarned = true;
        var missing = new System.Collections.Generic.List<string>();
        foreach (string st in stores) if (!added.Contains(st)) missing.Add(st);
        Kit.Log?.Warning((added.Count > 0 ? "For sale at " + string.Join(" and ", added) + ", but " : "")
                         + "couldn't find " + string.Join(" or ", missing) + " yet; it'll be added as soon as that shop shows up.");
    }

    /// <summary>
    /// Waits six seconds, renders one icon per frame, then gives the ones that failed two more
    /// passes four seconds apart; it is marked done if any icon succeeded.
    /// </summary>
    public static System.Collections.IEnumerator RenderIcons()
    {
        if (_iconsRendered) yield break;
        float wait = Time.unscaledTime + 6f;
        while (Time.unscaledTime < wait) yield return null;

        int done = 0;
        var failed = new System.Collections.Generic.List<ItemSpec>();
        foreach (ItemSpec spec in Catalog.Items)
        {
            if (RenderIcon(spec)) done++; else failed.Add(spec);
            yield return null;
        }
        for (int attempt = 0; attempt < 2 && failed.Count > 0; attempt++)
        {
            wait = Time.unscaledTime + 4f;
            while (Time.unscaledTime < wait) yield return null;
            for (int i = failed.Count - 1; i >= 0; i--)
            {
                if (RenderIcon(failed[i])) { done++; failed.RemoveAt(i); }
                yield return null;
            }
        }
        _iconsRendered = done > 0;
    }

    private static bool RenderIcon(ItemSpec spec)
    {
        GameObject host = null;
        try
        {
            // A model factory is preferred over a copy of the template; with neither there is
            // nothing to render, which counts as success.
            host = spec.IconModel != null ? spec.IconModel() : spec.Template != null ? UnityEngine.Object.Instantiate(spec.Template) : null;
            if (host == null) return true;
            host.transform.SetParent(null, false);
            host.transform.position = new Vector3(0, -500, 0);
            host.SetActive(true);
            Sprite icon = S1API.Rendering.IconFactory.GenerateIconSprite(host.transform, 256, false, true, 0.8f);
            // Only a missing sprite returns false, so only that case is retried by RenderIcons.
            if (icon == null) return false;
            // HideAndDontSave keeps the sprite and its texture from being unloaded or saved with
            // the scene.
            icon.hideFlags = HideFlags.HideAndDontSave;
            if (icon.texture != null) icon.texture.hideFlags = HideFlags.HideAndDontSave;
            var def = SRegistry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(spec.Id);
            if (def != null) def.Icon = icon;
            try { ShopManager.RefreshItemIcon(spec.Id); } catch { }
            return true;
        }
        catch (System.Exception e)
        {
            Kit.Log?.Warning($"Icon for {spec.Name} couldn't be rendered: {e.Message}");
            // Exceptions are logged and reported as success, so they are not retried.
            return true;
        }
        finally { if (host != null) UnityEngine.Object.Destroy(host); }
    }
}
