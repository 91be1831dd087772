/*
 * Checks the grave summary: item and coin counts, weight, gear ranked by tier then quality, the
 * ten-piece gear cap, the on-screen report following what is taken out, and an empty summary with
 * a warning when item data can't be read.
 */
using System.Linq;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class ContentsTests
{
    [Fact]
    public void GraveHoldsCountWeightCoinsAndGearRankedByTierThenQuality()
    {
        var player = Host.Boot();
        Host.Give(player, "Coins", 30);
        Host.Give(player, "Coins", 20);
        Host.Give(player, "Hammer", 1, 2);
        Host.Give(player, "HelmetLeather", 1, 2);
        Host.Give(player, "BeltStrength");
        Host.Give(player, "ShieldWood");
        Host.Give(player, "SwordBronze");
        Host.Give(player, "Bow", 1, 3);
        var grave = Host.DieAndRespawn(player, item: "Wood");

        var c = GraveContents.FromZdo(grave.GetComponent<ZNetView>().GetZDO());
        // The two coin gifts come back as one total, 30 + 20 = 50, and of the eight kinds handed
        // over only the six pieces of gear are notable, not the coins or the Wood.
        Assert.Equal((9, 50, 6), (c.Items, c.Coins, c.NotableCount));
        Assert.Equal(16.8f, c.Weight, 3);
        Assert.Equal("Crude bow (lvl 3);Bronze sword;Wood shield;Leather helmet (lvl 2);Megingjord;Hammer", c.Notable);
    }

    [Fact]
    public void AtMostTenPiecesOfGearAreKept()
    {
        var player = Host.Boot();
        for (int i = 0; i < 14; i++) Host.Give(player, "SwordBronze");
        // Fourteen swords go in, but the notable count stops at ten.
        Assert.Equal(10, GraveContents.Summarise(player.GetInventory()).NotableCount);
    }

    [Fact]
    public void TakingAnItemOutChangesWhatTheReportShows()
    {
        var player = Host.Boot();
        Host.Give(player, "Coins", 5);
        var grave = Host.DieAndRespawn(player);
        Engine.Run(3f);
        // DieAndRespawn adds one Wood to the five coins, hence two items; once one is taken out,
        // the label must read one item within 0.6 s of game time.
        Assert.Contains(">2 items<", Host.Label("Text"));

        var inventory = grave.GetComponent<Container>().GetInventory();
        inventory.RemoveItem(inventory.GetAllItems()[0]);
        Engine.Run(0.6f);
        Assert.Contains(">1 item<", Host.Label("Text"));
    }

    [Fact]
    public void UnreadableItemDataGivesAnEmptySummaryAndAWarning()
    {
        var player = Host.Boot();
        var grave = Host.DieAndRespawn(player);
        var zdo = grave.GetComponent<ZNetView>().GetZDO();
        // The stored item bytes are replaced with ones the reader cannot parse.
        zdo.Set(ZDOVars.s_items, new byte[] { 1, 0, 0, 0, 200 });
        var c = GraveContents.FromZdo(zdo);
        Assert.Equal((0, 0f, ""), (c.Items, c.Weight, c.Notable));
        Assert.Contains("[Warning:Odin's Raven Returns] Couldn't read a grave's contents", Host.Log.ToString());
    }
}
