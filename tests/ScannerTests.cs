/*
 * Checks the grave list built from live tombstones and the per-player grave records. It also
 * checks how a looted grave's record is dropped.
 */
using System.Linq;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class ScannerTests
{
    /// <summary>
    /// Round-trips the player's saved records: it loads them, appends one with fixed contents of 3
    /// items and 7 weight, and saves them again.
    /// </summary>
    private static void Remember(Player player, long world, long ticks, Vector3 at)
    {
        var records = GraveRecords.Load(player);
        records.Add(new GraveRecord { World = world, Ticks = ticks, Position = at, Items = 3, Weight = 7f });
        GraveRecords.Save(player, records);
    }

    [Fact]
    public void LiveGravesShowWhatTheyHoldAndRememberedOnesWhatTheyHeldNewestFirst()
    {
        Host.Boot();
        Host.DieAndRespawn(Player.m_localPlayer);
        Remember(Player.m_localPlayer, 4242, 1, new Vector3(2000f, 32f, 0f));
        Remember(Player.m_localPlayer, 7, 2, Vector3.zero);
        ZInput.Press(KeyCode.H);
        Engine.Run(0.5f);

        var graves = GraveScanner.Graves;
        // Of the two remembered records, only one should join the live grave in the list.
        Assert.Equal(2, graves.Count);
        Assert.True(graves[0].Live && graves[0].Ticks > graves[1].Ticks);
        Assert.Equal((false, 3), (graves[1].Live, graves[1].Contents.Items));
        // The live grave shows its current single item. The remembered one shows the saved counts,
        // marked as from the time of death.
        Assert.Contains("Holds: <color=orange>1 item</color>", Host.Label("Text"));
        Assert.Contains("Carry: <color=#9BD86E>it all fits</color>", Host.Label("Text"));
        Assert.Contains("Held: <color=orange>3 items</color>, <color=orange>7 weight</color> <color=#B0B0B0>(when you died)", Host.Label("Text"));
    }

    [Fact]
    public void ALootedGraveIsForgottenAfterThreeSweepsWhereSeenAndKeptWhereNot()
    {
        // Runs without a server.
        Host.Boot(server: false);
        var grave = Host.DieAndRespawn(Player.m_localPlayer);
        Remember(Player.m_localPlayer, 4242, 1, new Vector3(2000f, 32f, 0f));
        grave.Interact(Player.m_localPlayer);
        Engine.Run(3.9f);
        // At 3.9 s the looted grave's record is still kept.
        Assert.Equal(2, GraveRecords.Load(Player.m_localPlayer).Count);
        Engine.Run(2.3f);
        // By 6.2 s the third sweep has seen the looted grave gone and forgotten it. Only the
        // distant record, with Ticks 1, remains.
        Assert.Equal(1, Assert.Single(GraveRecords.Load(Player.m_localPlayer)).Ticks);
        Engine.Run(10f);
        // That record's grave, 2000 m away, is never seen, so later sweeps keep it.
        Assert.Single(GraveRecords.Load(Player.m_localPlayer));
    }
}
