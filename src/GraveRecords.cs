/*
 * Keeps the player's grave records as newline-separated, '|'-delimited lines in the player's
 * custom data. A Harmony prefix on the local player's death captures the killer into
 * _pendingCause. A postfix on grave setup completes that record with world, time of death,
 * position and contents, saves it and sets JustDied, and a postfix on grave start attaches a
 * RavenGuard to your own graves. Load parses every line; Save sorts newest first, trims to
 * MaxRecords and writes the whole value back.
 */
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace OdinsRavenReturns;

/// <summary>
/// Remembers what each of your graves was about - when it came to be, what killed you, and what was in it - separately from the
/// grave itself. The records are kept in the player's custom data, and this keeps the most recent forty across every world you play.
/// </summary>
internal static class GraveRecords
{
    /// <summary>
    /// The custom-data key; its value is rewritten whole on every save.
    /// </summary>
    private const string Key = "OdinsRavenReturns.Graves";
    private const int MaxRecords = 40;

    /// <summary>
    /// Set in the death prefix and consumed by the next grave setup for this player; a grave set up
    /// without it still gets a record, with no killer.
    /// </summary>
    private static GraveRecord _pendingCause;   // the death the next grave that's made here is the result of

    /// <summary>
    /// True from the moment your grave is made until the pages have looked themselves up after the respawn; an ordinary login
    /// (where nothing has set this) gets no reminder.
    /// </summary>
    internal static bool JustDied;

    /// <summary>Reads the records - or an empty list, if there are none.</summary>
    internal static List<GraveRecord> Load(Player player)
    {
        var list = new List<GraveRecord>();
        // A null player, a missing key or an empty value all give an empty list.
        if (player == null || !player.m_customData.TryGetValue(Key, out var raw) || string.IsNullOrEmpty(raw)) return list;

        foreach (var line in raw.Split('\n'))
        {
            var record = Parse(line);
            // Lines that don't parse are skipped, and since Save writes only the parsed records,
            // they are gone after the next save.
            if (record is not null) list.Add(record);
        }
        return list;
    }

    /// <summary>Stores the records - or forgets the key, once the list is empty.</summary>
    internal static void Save(Player player, List<GraveRecord> records)
    {
        if (player == null) return;
        records.Sort((a, b) => b.Ticks.CompareTo(a.Ticks));   // most recent first, so a cut keeps the newest
        // Sorting and trimming change the caller's list in place; everything past the 40 newest is
        // dropped.
        if (records.Count > MaxRecords) records.RemoveRange(MaxRecords, records.Count - MaxRecords);

        var raw = new System.Text.StringBuilder();
        foreach (var record in records)
        {
            if (raw.Length > 0) raw.Append('\n');
            raw.Append(Format(record));
        }
        if (raw.Length == 0) player.m_customData.Remove(Key);
        else player.m_customData[Key] = raw.ToString();
    }

    /// <summary>Drops the record of one grave, if there is one.</summary>
    internal static void Forget(Player player, long world, long ticks)
    {
        var records = Load(player);
        // The custom data is rewritten only when something was removed, and every record sharing
        // that world and ticks goes at once.
        if (records.RemoveAll(r => r.World == world && r.Ticks == ticks) > 0) Save(player, records);
    }

    /// <summary>A number telling one world from another: the current world's id, or 0 when there is none.</summary>
    internal static long CurrentWorld() => ZNet.World is null ? 0 : ZNet.World.m_uid;

    // --- How it's saved -----------------------------------------------------------------------------

    private static string Format(GraveRecord r)
    {
        // Invariant culture and the round-trip "R" format keep numbers exact whatever the locale.
        // The leading "1" is the layout marker Parse checks, and it is followed by 14 fields.
        var c = CultureInfo.InvariantCulture;
        return string.Join("|",
            "1",
            r.World.ToString(c), r.Ticks.ToString(c),
            r.Position.x.ToString("R", c), r.Position.y.ToString("R", c), r.Position.z.ToString("R", c),
            Clean(r.HitType), Clean(r.Killer), Clean(r.KillerPrefab),
            r.KillerLevel.ToString(c), r.KillerIsBoss ? "1" : "0",
            r.Items.ToString(c), r.Weight.ToString("R", c), r.Coins.ToString(c), Clean(r.Notable));
    }

    private static GraveRecord Parse(string line)
    {
        // Notable's names are joined with ';', not '|', so they stay one field.
        var f = line.Split('|');
        if (f.Length < 15 || f[0] != "1") return null;   // an unknown layout is treated like no record at all, not half-read
        var c = CultureInfo.InvariantCulture;
        try
        {
            return new GraveRecord
            {
                World = long.Parse(f[1], c), Ticks = long.Parse(f[2], c),
                Position = new Vector3(float.Parse(f[3], c), float.Parse(f[4], c), float.Parse(f[5], c)),
                HitType = f[6], Killer = f[7], KillerPrefab = f[8], KillerLevel = int.Parse(f[9], c), KillerIsBoss = f[10] == "1",
                Items = int.Parse(f[11], c), Weight = float.Parse(f[12], c), Coins = int.Parse(f[13], c), Notable = f[14],
            };
        }
        catch (System.FormatException) { return null; }
    }

    /// <summary>Keeps a creature called "Fred|eep" from reading as two fields.</summary>
    private static string Clean(string s) => (s ?? "").Replace('|', '/').Replace('\n', ' ');

    // --- Catching the death and the grave -----------------------------------------------------------

    /// <summary>
    /// Remembers what hit you as you die, for the grave that's made next. Only for the local player's death.
    /// </summary>
    [HarmonyPatch(typeof(Player), "OnDeath")]
    private static class OnDeathPatch
    {
        /// <summary>
        /// Runs before the game's own death handling and reads the private last hit through
        /// Harmony's field injection.
        /// </summary>
        private static void Prefix(Player __instance, HitData ___m_lastHit)
        {
            if (__instance != Player.m_localPlayer) return;

            var record = new GraveRecord();
            try
            {
                if (___m_lastHit is { } hit)
                {
                    record.HitType = hit.m_hitType.ToString();
                    var attacker = hit.GetAttacker();
                    // Self-inflicted or attacker-less hits leave Killer empty and the level 0,
                    // keeping only the hit type.
                    if (attacker != null && attacker != __instance)
                    {
                        // Another player is named by their player name with prefab "Player"; a
                        // creature is named by its localized name and its prefab.
                        record.Killer       = attacker is Player p ? p.GetPlayerName() : Localization.instance.Localize(attacker.m_name);
                        record.KillerPrefab = attacker is Player ? "Player" : Utils.GetPrefabName(attacker.gameObject);
                        record.KillerLevel  = attacker.GetLevel();
                        record.KillerIsBoss = attacker.IsBoss();
                    }
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning($"Couldn't tell what killed you: {e.Message}");   // a grave without its killer beats no record at all
            }
            // Stored even when reading failed, so the grave still pairs with a partly empty cause.
            _pendingCause = record;
        }
    }

    /// <summary>
    /// Pairs the death with the grave it leaves, for graves whose owner is the local player, and saves the record.
    /// </summary>
    [HarmonyPatch(typeof(TombStone), nameof(TombStone.Setup))]
    private static class SetupPatch
    {
        private static void Postfix(TombStone __instance, long ownerUID, ZNetView ___m_nview, Container ___m_container)
        {
            var player = Player.m_localPlayer;
            // The grave's owner is compared with the profile's player id, the same id StartPatch
            // checks.
            if (player == null || Game.instance == null || ownerUID != Game.instance.GetPlayerProfile().GetPlayerID()) return;   // someone else's stone in our world
            if (___m_nview == null || !___m_nview.IsValid()) return;

            var record = _pendingCause ?? new GraveRecord();
            // Consumed here, so a later grave can't inherit this cause.
            _pendingCause = null;

            record.World = CurrentWorld();
            record.Ticks = ___m_nview.GetZDO().GetLong(ZDOVars.s_timeOfDeath, 0);
            // Ticks is the grave's identity, matched against the ZDO's time of death by the
            // scanner, so a zero stamp couldn't be tracked.
            if (record.Ticks == 0) return;   // no time of death to know this grave by
            record.Position = __instance.transform.position;
            // Summarised from the container at creation; the page later reads current contents off
            // the ZDO while the grave stands.
            if (___m_container != null) GraveContents.Summarise(___m_container.GetInventory()).CopyTo(record);

            var records = Load(player);
            records.RemoveAll(r => r.World == record.World && r.Ticks == record.Ticks);   // defensive: one record per grave
            records.Add(record);
            Save(player, records);

            // Read and cleared by GravePanel once the respawn delay has passed.
            JustDied = true;
            GraveScanner.Poke();   // don't make the page wait for the next sweep
        }
    }

    /// <summary>
    /// Puts a RavenGuard on each of your graves as it starts, unless it has one already.
    /// </summary>
    [HarmonyPatch(typeof(TombStone), "Start")]
    private static class StartPatch
    {
        private static void Postfix(TombStone __instance, ZNetView ___m_nview)
        {
            if (___m_nview == null || !___m_nview.IsValid() || Game.instance == null) return;
            // Only the ZDO's owner field decides; graves belonging to other players get no guard.
            if (___m_nview.GetZDO().GetLong(ZDOVars.s_owner, 0) != Game.instance.GetPlayerProfile().GetPlayerID()) return;   // a friend's grave nearby
            if (__instance.GetComponent<RavenGuard>() == null) __instance.gameObject.AddComponent<RavenGuard>();
        }
    }
}
