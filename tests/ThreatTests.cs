/*
 * Checks the hostile count around a point: radius, ignore list, and which creatures are skipped.
 * The result is a report with a total, a boss flag and per-prefab counts. A grave whose area is
 * not loaded gives a report marked unknown, and the text says it is too far.
 */
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class ThreatTests
{
    [Fact]
    public void HostilesInRangeAreCountedAndGroupedMostFirstLeavingOutThePassiveTamedDeadAndIgnored()
    {
        // The ignore list is written with mixed case and stray spaces, so names must be trimmed
        // and compared without case.
        Host.Boot("[General];ThreatRadius = 20;IgnoredCreatures = greydwarf_elite , TROLL");
        var at = new Vector3(40f, 32f, 20f);
        Host.Spawn("Greydwarf", at + new Vector3(10f, 0f, 0f));
        Host.Spawn("Skeleton", at + new Vector3(0f, 0f, 19f));
        Host.Spawn("Skeleton", at);
        Host.Spawn("Greydwarf", at + new Vector3(21f, 0f, 0f));
        Host.Spawn("Deer", at);
        Host.Spawn("Wolf", at).SetTamed(true);
        Host.Spawn("Greydwarf_Elite", at);
        Host.Spawn("Troll", at);
        // This skeleton is hit to death before the count, so it must be left out.
        Host.Hit(Host.Spawn("Skeleton", at));

        var report = ThreatRadar.Around(at, Player.m_localPlayer);
        Assert.True(report.Known);
        // Counted: Greydwarf at 10 m and Skeletons at 19 m and 0 m. Left out: the Greydwarf at 21
        // m, the passive Deer, the tamed Wolf and both ignored names.
        Assert.Equal((3, false, "Skeleton"), (report.Total, report.Boss, report.FirstPrefab));
        // Groups are sorted by count, highest first.
        Assert.Equal(new[] { ("Skeleton", 2), ("Greydwarf", 1) }, report.Hostiles.ConvertAll(p => (p.Key, p.Value)));

        Host.Spawn("Eikthyr", at);
        Assert.True(ThreatRadar.Around(at, Player.m_localPlayer).Boss);
    }

    [Fact]
    public void AGraveWhoseZoneIsNotLoadedIsTooFarToReport()
    {
        Host.Boot();
        var at = new Vector3(400f, 32f, 0f);
        Host.Spawn("Greydwarf", at);
        // 400 m from the player the zone is not loaded, so the spawned Greydwarf cannot be
        // counted.
        Assert.False(ThreatRadar.Around(at, Player.m_localPlayer).Known);

        var graves = new System.Collections.Generic.List<GraveInfo> { new() { Live = true, Position = at } };
        Assert.Contains("Nearby: <color=#B0B0B0>too far for the raven to report</color>", GraveText.Body(graves, Player.m_localPlayer, 0));
    }
}
