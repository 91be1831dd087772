/*
 * Checks the plug-in's loading and unloading: the log line, default and user settings held to
 * range, the Harmony patch on Player.OnDeath, the GraveScanner and GravePanel parts, a show-key
 * with a modifier, and that after the Plugin component is destroyed the parts are gone and a death
 * leaves no record or RavenGuard.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadBindsDefaultsPatchesAndStartsItsParts()
    {
        Host.Boot();
        Assert.Contains("Odin's Raven Returns 0.1.3 loaded.", Host.Log.ToString());
        Assert.Equal(KeyCode.H, Plugin.ShowKey.Value.MainKey);
        Assert.Equal(3, Plugin.MaxGraves.Value);
        Assert.Contains("MaxGraves = 3", File.ReadAllText($"BepInEx/config/{Plugin.Guid}.cfg"));
        Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "OnDeath")).Owners);
        Assert.NotNull(Chainloader.ManagerObject.GetComponent<GraveScanner>());
        Assert.NotNull(Chainloader.ManagerObject.GetComponent<GravePanel>());
    }

    [Fact]
    public void UsersValuesAreReadAndHeldToTheirRange()
    {
        Host.Boot("[General];MaxGraves = 50;NotableItems = -3;IgnoredCreatures = Deer, Troll;[Display];ShowKey = J + LeftShift;ShowAfterRespawn = false");
        // Out-of-range values are held to range: 50 graves become 10 and -3 notable items become
        // 0.
        Assert.Equal(10, Plugin.MaxGraves.Value);
        Assert.Equal(0, Plugin.NotableItems.Value);
        Assert.Equal("Deer, Troll", Plugin.IgnoredCreatures.Value);
        Assert.False(Plugin.ShowAfterRespawn.Value);
        Assert.Equal(KeyCode.J, Plugin.ShowKey.Value.MainKey);
        Assert.Equal(new[] { KeyCode.LeftShift }, Plugin.ShowKey.Value.Modifiers.ToArray());
        ZInput.Press(KeyCode.J);
        Engine.Run(0.1f);
        // J alone does nothing; only with LeftShift held does it open the report.
        Assert.False(Host.Shown);
        ZInput.Hold(KeyCode.LeftShift, true);
        ZInput.Press(KeyCode.J);
        Engine.Run(0.1f);
        ZInput.Hold(KeyCode.LeftShift, false);
        Assert.True(Host.Shown);
    }

    [Fact]
    public void UnloadRemovesThePatchesThePanelAndTheScanner()
    {
        var player = Host.Boot();
        Object.Destroy(Chainloader.ManagerObject.GetComponent<Plugin>());
        // Destroy only queues the removal, and the end of this Engine.Frame carries it out, which
        // the two checks below rely on.
        Engine.Frame();
        Assert.Null(Chainloader.ManagerObject.GetComponent<GravePanel>());
        Assert.Null(Chainloader.ManagerObject.GetComponent<GraveScanner>());
        Host.DieAndRespawn(player);
        Assert.Empty(GraveRecords.Load(Player.m_localPlayer));
        Assert.Null(Host.Graves()[0].GetComponent<RavenGuard>());
    }
}
