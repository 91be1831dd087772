/*
 * Finds your graves in the world and merges them with the saved records into the list the panel
 * shows. GraveScanner.Update sweeps the ZDOs of the grave prefab across frames, swapping in a new
 * _found list only when a sweep completes, and then forgets records of graves missing from several
 * sweeps in a row. Refresh, called by the panel, joins _found with this world's records by
 * time-of-death ticks into Graves. All of it hangs on the single instance set in Awake: without
 * it, Poke and Refresh do nothing and Scanned is false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OdinsRavenReturns;

/// <summary>One of your graves as the page knows it: found standing now, or remembered from its record.</summary>
internal sealed class GraveInfo
{
    /// <summary>
    /// The time of death, and the key that joins a found ZDO to its record.
    /// </summary>
    public long    Ticks;
    public Vector3 Position;
    /// <summary>Found on the last full sweep.</summary>
    public bool  Live;
    /// <summary>
    /// Read from the ZDO for live graves only; remembered ones leave it false.
    /// </summary>
    public bool  InWater;
    public ContentsSummary Contents;
    public GraveRecord Record;   // null for a grave we have no record of
}

/// <summary>
/// Watches the world for your graves. Graves are found by sweeping the client's ZDO store for the grave prefab a piece at a time,
/// and checking each for your player id; their contents are read from the saved item data, so no zone has to be loaded.
/// </summary>
internal class GraveScanner : MonoBehaviour
{
    private const float RestInterval = 2f;

    /// <summary>Sweeps in a row with it gone before we believe a grave was opened or removed.</summary>
    private const int ScansBeforeForgetting = 3;

    private static GraveScanner _instance;

    // The sweep under way, and the last one that finished.
    private readonly List<ZDO> _scanning = new();
    /// <summary>
    /// Replaced rather than edited when a sweep finishes, so Refresh always sees one complete
    /// sweep.
    /// </summary>
    private List<ZDO>          _found = new();
    /// <summary>
    /// The cursor into the ZDO store; nonzero means a sweep is mid-way, and the rest interval is
    /// then ignored.
    /// </summary>
    private int   _index;
    private float _nextScan;
    private bool  _haveFullScan;
    /// <summary>
    /// Resolved once from the local player's grave prefab and kept for the session, across worlds.
    /// </summary>
    private string _prefabName;
    private int    _prefabHash;
    private readonly Dictionary<long, int> _missing = new();   // your stamps the last sweeps didn't find, by how many times in a row

    /// <summary>
    /// Rescan at the next opportunity rather than after the rest interval.
    /// </summary>
    internal static void Poke()
    {
        if (_instance != null) _instance._nextScan = 0f;   // a sweep already under way still finishes first
    }

    private void Awake() => _instance = this;

    /// <summary>
    /// Sweeps the ZDO store a piece at a time, every RestInterval seconds or sooner when poked; the found list changes only once a
    /// whole sweep has come back.
    /// </summary>
    private void Update()
    {
        // Leaving a world drops all sweep state, so the next world's records aren't judged on
        // stale ZDOs.
        if (ZDOMan.instance is null || ZNet.instance == null)
        {
            // In the main menu, between worlds, in a loading screen: nothing's valid.
            _haveFullScan = false;
            _found.Clear();
            _index = 0;
            _scanning.Clear();
            _missing.Clear();
            return;
        }
        if (Player.m_localPlayer == null || Game.instance == null) return;

        // A new sweep starts only after the rest interval; one already under way continues every
        // frame.
        if (_index == 0 && Time.time < _nextScan) return;

        // The local player's grave prefab, and its hash for matching ZDOs.
        if (_prefabName is null)
        {
            _prefabName = Player.m_localPlayer.m_tombstone != null ? Player.m_localPlayer.m_tombstone.name : "Player_tombstone";
            _prefabHash = _prefabName.GetStableHashCode();
        }

        // Returns false while the sweep is still partial, with matches building up in _scanning
        // over several frames.
        if (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(_prefabName, _scanning, ref _index)) return;   // not done sweeping yet

        var previous = _found;
        // A copy, because _scanning is cleared for the next sweep; the old found list is emptied
        // and dropped.
        _found = new List<ZDO>(_scanning);   // this sweep stands
        previous.Clear();
        _scanning.Clear();
        _index = 0;
        _haveFullScan = true;
        _nextScan = Time.time + RestInterval;
        ForgetLootedGraves();
    }

    /// <summary>
    /// Drops your remembered graves of this world that the sweeps no longer find - only where this client can answer for them (as
    /// the server, or with the grave's zone loaded), and only after ScansBeforeForgetting misses in a row, which rides over a sweep
    /// that catches an area mid-change.
    /// </summary>
    private void ForgetLootedGraves()
    {
        var player = Player.m_localPlayer;
        long owner = Game.instance.GetPlayerProfile().GetPlayerID();
        long world = GraveRecords.CurrentWorld();

        // The ticks of your graves still standing; a record counts as present if any standing
        // grave shares its ticks.
        var standing = new HashSet<long>();
        foreach (var zdo in _found)
            if (IsGraveOf(zdo, owner))
                standing.Add(zdo.GetLong(ZDOVars.s_timeOfDeath));

        var records    = GraveRecords.Load(player);
        bool changed   = false;
        foreach (var record in records.ToArray())
        {
            if (record.World != world) continue;   // stamps from other worlds aren't ours to judge
            // Found again, so the miss count starts over.
            if (standing.Contains(record.Ticks)) { _missing.Remove(record.Ticks); continue; }

            // A server sees every grave; otherwise only those in loaded zones.
            bool canSee = ZNet.instance.IsServer() || (ZoneSystem.instance != null && ZoneSystem.instance.IsZoneLoaded(record.Position));
            // A grave this client can't see leaves its count unchanged instead of counting as a
            // miss.
            if (!canSee) continue;

            _missing.TryGetValue(record.Ticks, out int missed);
            // With ScansBeforeForgetting at 3, misses 1 and 2 are stored and the third removes the
            // record, so forgetting takes three finished sweeps in a row that missed a visible
            // grave.
            if (++missed < ScansBeforeForgetting) { _missing[record.Ticks] = missed; continue; }

            _missing.Remove(record.Ticks);
            records.Remove(record);
            changed = true;
        }
        // Saved at most once per sweep, and only when something was removed.
        if (changed) GraveRecords.Save(player, records);
    }

    /// <summary>
    /// Redoes the graves list from the last full scan and the saved records of the current world: graves still standing with their
    /// contents read off the ZDO, then remembered ones the scan didn't find with the contents their record holds. Newest first.
    /// </summary>
    internal static void Refresh()
    {
        Graves.Clear();
        var player = Player.m_localPlayer;
        if (_instance == null || player == null || Game.instance == null) return;

        long owner = Game.instance.GetPlayerProfile().GetPlayerID();
        long world = GraveRecords.CurrentWorld();

        // Records from other worlds are never here at all.
        var recordsByTicks = new Dictionary<long, GraveRecord>();
        // Keyed by ticks, so a later record with the same ticks replaces an earlier one.
        foreach (var record in GraveRecords.Load(player))
            if (record.World == world) recordsByTicks[record.Ticks] = record;

        var seen = new HashSet<long>();
        foreach (var zdo in _instance._found)
        {
            if (!_instance.IsGraveOf(zdo, owner)) continue;
            long ticks = zdo.GetLong(ZDOVars.s_timeOfDeath);
            if (!seen.Add(ticks)) continue;   // two graves sharing a time of death are listed once

            recordsByTicks.TryGetValue(ticks, out var record);
            // Live entries take their contents from the ZDO's current item data, so a partly
            // looted grave shows what's left; a grave with no record still appears, with Record
            // null.
            Graves.Add(new GraveInfo
            {
                Ticks    = ticks,
                Position = zdo.GetPosition(),
                Live     = true,
                InWater  = zdo.GetBool(ZDOVars.s_inWater, false),
                Contents = GraveContents.FromZdo(zdo),
                Record   = record,
            });
        }

        // Records whose grave wasn't in the last sweep are listed from the summary saved at death,
        // with Live and InWater false.
        foreach (var record in recordsByTicks.Values)
        {
            if (seen.Contains(record.Ticks)) continue;
            Graves.Add(new GraveInfo
            {
                Ticks    = record.Ticks,
                Position = record.Position,
                Live     = false,
                Contents = ContentsSummary.From(record),
                Record   = record,
            });
        }

        Graves.Sort((a, b) => b.Ticks.CompareTo(a.Ticks));   // newest first
    }

    /// <summary>Is this ZDO one of your graves: valid, of the grave prefab, and owned by this player?</summary>
    private bool IsGraveOf(ZDO zdo, long owner)
        => zdo.IsValid() && zdo.GetPrefab() == _prefabHash && zdo.GetLong(ZDOVars.s_owner) == owner;

    /// <summary>True once at least one full sweep of this world has come back.</summary>
    internal static bool Scanned => _instance != null && _instance._haveFullScan;

    /// <summary>Your graves as the last refresh reported them.</summary>
    internal static readonly List<GraveInfo> Graves = new();
}
