/*
 * Turns a grave's inventory into a ContentsSummary. FromZdo loads the grave's saved item bytes
 * into one reused scratch inventory, summarises it, and caches each result by ZDO id and data
 * revision. Summarise counts items, weight and coins and ranks the gear, and Describe names each
 * notable piece. A read that throws yields an empty summary instead of an exception.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OdinsRavenReturns;

/// <summary>
/// Reads a grave's inventory - straight off the grave's saved data, without spawning it - and condenses it down to a summary: how
/// many things, how heavy, how much coin and the best gear.
/// </summary>
internal static class GraveContents
{
    /// <summary>The most impressive handful kept per grave.</summary>
    private const int MaxNotableStored = 10;

    /// <summary>
    /// The tier of each gear type, lowest first in the sort; item types missing from this map are
    /// never listed as notable.
    /// </summary>
    private static readonly Dictionary<ItemDrop.ItemData.ItemType, int> GearRank = new()
    {
        [ItemDrop.ItemData.ItemType.TwoHandedWeapon]     = 0,
        [ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft] = 0,
        [ItemDrop.ItemData.ItemType.OneHandedWeapon]     = 0,
        [ItemDrop.ItemData.ItemType.Bow]        = 0,
        [ItemDrop.ItemData.ItemType.Shield]     = 1,
        [ItemDrop.ItemData.ItemType.Chest]      = 2,
        [ItemDrop.ItemData.ItemType.Legs]       = 2,
        [ItemDrop.ItemData.ItemType.Helmet]     = 2,
        [ItemDrop.ItemData.ItemType.Shoulder]   = 2,
        [ItemDrop.ItemData.ItemType.Utility]    = 3,
        [ItemDrop.ItemData.ItemType.Trinket]    = 3,
        [ItemDrop.ItemData.ItemType.Tool]       = 4,
    };

    /// <summary>One scratch inventory, reused for every grave that's read.</summary>
    private static Inventory _scratch;

    /// <summary>
    /// Maps a ZDO id to the data revision it was read at, paired with its summary; a changed
    /// revision forces a fresh read.
    /// </summary>
    private static readonly Dictionary<ZDOID, KeyValuePair<uint, ContentsSummary>> Cache = new();

    /// <summary>
    /// What's in a grave's inventory, without spawning or owning it: loads an inventory of our own from the grave's saved item
    /// data. Cached by the ZDO's data revision, so it's recomputed only when the inventory has changed.
    /// </summary>
    internal static ContentsSummary FromZdo(ZDO zdo)
    {
        if (Cache.TryGetValue(zdo.m_uid, out var entry) && entry.Key == zdo.DataRevision) return entry.Value;

        ContentsSummary summary = null;
        // With no saved item data, or no ObjectDB instance yet, summary stays null and falls
        // through to an empty one.
        if (zdo.GetByteArray(ZDOVars.s_items) is { } saved && ObjectDB.instance != null)
        {
            try
            {
                // Created on first use and reused for every grave; Summarise reads it fully before
                // the next call loads another grave into it.
                _scratch ??= new Inventory("OdinsRavenReturns", null, 8, 8);
                _scratch.Load(new ZPackage(saved));
                summary = Summarise(_scratch);
            }
            catch (System.Exception e)
            {
                // One unreadable grave shouldn't empty the page.
                Plugin.Log.LogWarning($"Couldn't read a grave's contents: {e.Message}");
            }
        }
        summary ??= new ContentsSummary();
        // A crude bound: past 64 entries the whole cache is dropped at once. Failed reads are
        // cached too, as empty summaries, until the revision changes.
        if (Cache.Count > 64) Cache.Clear();
        Cache[zdo.m_uid] = new KeyValuePair<uint, ContentsSummary>(zdo.DataRevision, summary);
        return summary;
    }

    internal static ContentsSummary Summarise(Inventory inventory)
    {
        var s = new ContentsSummary();
        if (inventory is null) return s;

        s.Items  = inventory.NrOfItems();
        s.Weight = inventory.GetTotalWeight();

        var gear = new List<ItemDrop.ItemData>();
        foreach (var item in inventory.GetAllItems())
        {
            if (item?.m_shared is not { } shared) continue;
            // Coins are summed by stack and never enter the gear list: two stacks of 50 give Coins
            // 100.
            if (shared.m_name == "$item_coins") { s.Coins += item.m_stack; continue; }
            if (GearRank.ContainsKey(shared.m_itemType)) gear.Add(item);
        }

        // Most worth having first: weapons, then shields, armour, utility items and trinkets, then tools; within a tier, the
        // better quality, then the sturdier piece.
        gear.Sort((a, b) =>
        {
            int c = GearRank[a.m_shared.m_itemType].CompareTo(GearRank[b.m_shared.m_itemType]);
            if (c != 0) return c;
            // Quality and durability compare b against a, so higher values come first.
            int q = b.m_quality.CompareTo(a.m_quality);
            return q != 0 ? q : b.m_shared.m_maxDurability.CompareTo(a.m_shared.m_maxDurability);
        });

        // At most MaxNotableStored names are kept, so 14 pieces of gear give NotableCount 10.
        s.NotableCount = Mathf.Min(gear.Count, MaxNotableStored);
        var names = new List<string>();
        for (int i = 0; i < s.NotableCount; i++) names.Add(Describe(gear[i]));
        s.Notable = string.Join(";", names);
        return s;
    }

    private static string Describe(ItemDrop.ItemData item)
    {
        string name = Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name;
        name = name.Replace(';', ',').Replace('|', '/');   // both separators are ours; a silly translation shouldn't get through them
        // The level is shown only for upgradable items above level 1; a level-3 sword reads "Sword
        // (lvl 3)", and a level-1 one plain "Sword".
        return item.m_quality > 1 && item.m_shared.m_maxQuality > 1 ? $"{name} (lvl {item.m_quality})" : name;
    }
}
