/*
 * Checks the report text built from graves, killer records, elapsed time and nearby threats. The
 * General options shape it: how many items are named, how many graves are listed, and whether
 * contents and flavor lines appear. Cause phrasing, the rounding of elapsed time and the remark
 * pools are tested directly against their static helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class TextTests
{
    [Fact]
    public void ReportTellsWhereWhenHowWhatFitsAndWhoIsNear()
    {
        // NotableItems 2 names two gear items and folds the rest into "and 1 more".
        var player = Host.Boot("[General];NotableItems = 2");
        var at = new Vector3(40f, 25f, 125f);
        player.transform.position = at;
        foreach (var item in new[] { "SwordBronze", "ShieldWood", "HelmetLeather" }) Host.Give(player, item);
        Host.Give(player, "Wood", 10);
        Host.Spawn("Greydwarf", at + new Vector3(5f, 0f, 0f));
        Host.Spawn("Greydwarf", at + new Vector3(0f, 0f, 5f));
        // The killer is a level 2 Troll, shown as 1 star.
        Host.DieAndRespawn(player, Host.Spawn("Troll", at, 2), item: null);
        // With the limit cut to 5, "21 over" means the counted weight comes to 26.
        Player.m_localPlayer.m_maxCarryWeight = 5f;
        Engine.Run(3f);

        string text = Host.Label("Text");
        Assert.StartsWith("<i><color=#B9B3A8>", text);
        Assert.Contains("Where: <color=orange>145 m north</color>, straight ahead, in the <color=orange>Meadows</color>\n", text);
        Assert.Contains("Died: <color=orange>moments ago</color> (day 3). Killed by a <color=orange>Troll</color> (1 star)\n", text);
        Assert.Contains("Gear: <color=orange>Bronze sword, Wood shield</color> and 1 more\n", text);
        Assert.Contains("Carry: <color=#FF6A55>21 over your limit</color>\n", text);
        // The two Greydwarfs group into "x2". The Troll standing at the death spot is counted too.
        Assert.Contains("Nearby: <color=#FF6A55>Greydwarf x2, Troll</color>\n", text);
        Assert.EndsWith("It's floating. Bring a boat.</color>\n", text);
    }

    [Fact]
    public void BodyListsUpToMaxGravesLeavesOutSwitchedOffPartsOrSaysThereAreNone()
    {
        var player = Host.Boot("[General];MaxGraves = 2;ShowContents = false;ShowFlavor = false");
        // Ticks 3, 2, 1 put the graves newest first. At 2500 m the distance is written as 2.5 km.
        var graves = Enumerable.Range(0, 3).Select(i => new GraveInfo { Ticks = 3 - i, Position = new Vector3(0f, 0f, 2500f), Contents = new ContentsSummary() }).ToList();
        string text = GraveText.Body(graves, player, 0);
        Assert.Equal("Your graves (3)", GraveText.Title(graves));
        Assert.StartsWith("\n<b>Newest</b>\nWhere: <color=orange>2.5 km north", text);
        Assert.Contains("<b>Older</b>", text);
        Assert.DoesNotContain("Oldest", text);
        // Only two graves fit in MaxGraves 2. The third becomes a footnote, and no "Oldest"
        // heading appears.
        Assert.EndsWith("And 1 older grave not listed. See MaxGraves.</color>", text);
        Assert.DoesNotContain("Hold", text);
        // The option is read on each call, so raising it lists the third grave as Oldest.
        Plugin.MaxGraves.Value = 3;
        Assert.Contains("<b>Oldest</b>", GraveText.Body(graves, player, 0));

        // Flavor is switched back on before the empty-list check.
        Plugin.ShowFlavor.Value = true;
        Assert.Contains("No graves of yours in this world.", GraveText.Body(new List<GraveInfo>(), player, 0));
    }

    [Fact]
    public void CauseNamesPlayersBossesStarsArticlesAndEveryHitType()
    {
        string Killed(string name, int level, bool boss = false, string prefab = "Troll")
            => GraveText.Cause(new GraveRecord { Killer = name, KillerLevel = level, KillerIsBoss = boss, KillerPrefab = prefab });
        Assert.Equal("Killed by <color=orange>Bjorn</color>", Killed("Bjorn", 1, prefab: "Player"));
        // A player or a boss gets no article. A boss also gets no stars, even at level 3.
        Assert.Equal("Killed by <color=orange>Eikthyr</color>", Killed("Eikthyr", 3, true));
        Assert.Equal("Killed by a <color=orange>Troll</color>", Killed("Troll", 1));
        Assert.Equal("Killed by a <color=orange>Troll</color> (1 star)", Killed("Troll", 2));
        // Stars are level minus one. A name starting with a vowel takes "an".
        Assert.Equal("Killed by an <color=orange>Abomination</color> (2 stars)", Killed("Abomination", 3));

        // Every hit type except Undefined must have its own wording, not the unknown-cause
        // fallback.
        foreach (var type in System.Enum.GetNames(typeof(HitData.HitType)).Where(t => t != "Undefined"))
            Assert.NotEqual("Died of causes unknown", GraveText.Cause(new GraveRecord { HitType = type }));
        Assert.Equal("Died of causes unknown", GraveText.Cause(new GraveRecord { HitType = "Undefined" }));
        // With neither killer nor hit type set, there is no cause line at all.
        Assert.Null(GraveText.Cause(new GraveRecord()));
    }

    [Fact]
    public void AgoRoundsToMinutesHoursAndDays()
    {
        var said = new[] { 59, 60, 3569, 3600, 5400, 172739, 172800 }.Select(s => GraveText.Ago(s));
        // Values under 60 s read "moments ago". Minutes are floored, so 3569 s is 59 min. Hours
        // run up to 47 h 59 min, and 172800 s (48 h) switches to days.
        Assert.Equal(new[] { "moments ago", "1 min ago", "59 min ago", "1 h ago", "1 h 30 min ago", "47 h 59 min ago", "2 days ago" }, said);
    }

    [Fact]
    public void RemarksWarnOfDangerAndBossesGreetYouAtTheGraveAndNoteNoGraves()
    {
        var player = Host.Boot();
        // Reads a private static remark pool through reflection, so the picked line can be checked
        // against its pool.
        string[] Pool(string name) => (string[])typeof(Remarks).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var far = new List<GraveInfo> { new() { Position = new Vector3(0f, 0f, 500f) } };
        var here = new List<GraveInfo> { new() { Position = player.transform.position } };

        Assert.Contains(Remarks.Pick(far, new ThreatReport { Known = true, Total = 1 }, player, 5), Pool("Danger"));
        Assert.Contains(Remarks.Pick(far, new ThreatReport { Known = true, Total = 1, Boss = true }, player, 5), Pool("BossDanger"));
        // A grave at the player's own position with no threats picks an arrival remark.
        Assert.Contains(Remarks.Pick(here, new ThreatReport { Known = true }, player, 5), Pool("Arrived"));
        Assert.Contains(Remarks.Pick(new List<GraveInfo>(), null, player, 5), Pool("None"));
    }
}
