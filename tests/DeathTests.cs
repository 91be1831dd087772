/*
 * Checks what a local player's death stores through GraveRecords, how a boss, another player or a
 * killer-less hit is named, that another player's grave gets no record or RavenGuard, the
 * forty-record cap, how saved lines cope with separators and bad lines, and when the report opens
 * and closes.
 */
using System.Collections.Generic;
using System.Linq;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class DeathTests
{
    [Fact]
    public void DeathRecordsWorldTimeGraveKillerAndContents()
    {
        var player = Host.Boot();
        player.transform.position = new Vector3(100f, 32f, 10f);
        Host.Give(player, "Coins", 12);
        Host.Give(player, "SwordBronze", 1, 2);
        // item: null keeps DieAndRespawn from adding Wood, so only the 12 coins and the sword are
        // carried.
        var grave = Host.DieAndRespawn(player, Host.Spawn("Greydwarf", new Vector3(102f, 32f, 10f), 3), item: null);

        var r = Assert.Single(GraveRecords.Load(Player.m_localPlayer));
        Assert.Equal(4242, r.World);
        Assert.Equal(grave.GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_timeOfDeath), r.Ticks);
        Assert.True(r.Ticks > 0);
        Assert.Equal(new Vector3(100f, 32f, 10f), r.Position);
        Assert.Equal(("EnemyHit", "Greydwarf", "Greydwarf", 3, false), (r.HitType, r.Killer, r.KillerPrefab, r.KillerLevel, r.KillerIsBoss));
        Assert.Equal((2, 12, "Bronze sword (lvl 2)"), (r.Items, r.Coins, r.Notable));
        Assert.Equal(2f, r.Weight, 3);
    }

    [Fact]
    public void KillerIsABossAnotherPlayerByNameOrOnlyTheHitType()
    {
        var player = Host.Boot();
        Host.DieAndRespawn(player, Host.Spawn("Eikthyr", Vector3.zero));
        var viking = Host.Spawn("Player", Vector3.zero).GetComponent<Player>();
        viking.SetPlayerID(2002, "Bjorn");
        Host.DieAndRespawn(Player.m_localPlayer, viking, HitData.HitType.PlayerHit);
        Host.DieAndRespawn(Player.m_localPlayer, null, HitData.HitType.Fall);

        var records = GraveRecords.Load(Player.m_localPlayer);
        // Records come back newest first: index 0 is the fall, the last of the three deaths, and
        // the Eikthyr death is at index 2.
        Assert.Equal(("Fall", "", "", 0), (records[0].HitType, records[0].Killer, records[0].KillerPrefab, records[0].KillerLevel));
        Assert.Equal(("Bjorn", "Player"), (records[1].Killer, records[1].KillerPrefab));
        Assert.Equal(("Eikthyr", true), (records[2].Killer, records[2].KillerIsBoss));
    }

    [Fact]
    public void AnotherPlayersGraveGetsNoRecordAndNoRaven()
    {
        Host.Boot();
        var viking = Host.Spawn("Player", Vector3.zero).GetComponent<Player>();
        viking.SetPlayerID(2002, "Bjorn");
        var grave = Host.DieAndRespawn(viking);
        Assert.Equal(2002, grave.GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_owner));
        Assert.Empty(GraveRecords.Load(Player.m_localPlayer));
        Assert.Null(grave.GetComponent<RavenGuard>());
        Assert.False(GraveRecords.JustDied);
    }

    [Fact]
    public void OnlyTheNewestFortyAreKept()
    {
        var player = Host.Boot();
        GraveRecords.Save(player, Enumerable.Range(1, 45).Select(t => new GraveRecord { World = 1, Ticks = t }).ToList());
        var kept = GraveRecords.Load(player);
        Assert.Equal(40, kept.Count);
        // Ticks 1 to 45 are saved; keeping the newest forty leaves 45 down to 6 and drops 1 to 5.
        Assert.Equal((45, 6), (kept[0].Ticks, kept[39].Ticks));
    }

    [Fact]
    public void ALineSurvivesSeparatorsAndBadLinesAreSkipped()
    {
        var player = Host.Boot();
        var record = new GraveRecord { World = -7, Ticks = 99, Position = new Vector3(0.1f, -2.5e-7f, 1e6f), Killer = "Fred|eep\nthe", Notable = "Axe;Shield", Weight = 1f / 3f };
        GraveRecords.Save(player, new List<GraveRecord> { record });
        string good = player.m_customData["OdinsRavenReturns.Graves"];
        // Five lines in all: the good one, a copy with its first character swapped for "2", a copy
        // whose ticks read 9x9, a three-field line and an empty line; only one record may come
        // back.
        player.m_customData["OdinsRavenReturns.Graves"] = string.Join("\n", good, "2" + good.Substring(1), good.Replace("|99|", "|9x9|"), "1|2|3", "");

        var back = Assert.Single(GraveRecords.Load(player));
        // The pipe and newline in the killer's name come back as a slash and a space, while the
        // position and a weight of one third survive exactly.
        Assert.Equal((record.Position, "Fred/eep the", "Axe;Shield", record.Weight), (back.Position, back.Killer, back.Notable, back.Weight));
        Assert.Equal(2, ContentsSummary.From(back).NotableCount);
    }

    [Fact]
    public void ReportOpensOnceRespawnDelayAfterTheRespawnUnlessSwitchedOff()
    {
        var player = Host.Boot("[Display];ShowSeconds = 2;FadeOutSeconds = 0");
        Host.DieAndRespawn(player, type: HitData.HitType.Fall);
        // After DieAndRespawn's own 3.1 s, the report is still closed 2.3 s later, open by 2.7 s,
        // and closed again after 6 s more with ShowSeconds 2 and no fade.
        Engine.Run(2.3f);
        Assert.False(Host.Shown);
        Engine.Run(0.4f);
        Assert.True(Host.Shown);
        Assert.Equal("Your grave", Host.Label("Topic"));
        Engine.Run(6f);
        Assert.False(Host.Shown);

        // A second Boot starts a new world in which the report is switched off after respawn.
        player = Host.Boot("[Display];ShowAfterRespawn = false");
        Host.DieAndRespawn(player);
        Engine.Run(5f);
        Assert.False(Host.Shown);
        Assert.False(GraveRecords.JustDied);
    }
}
