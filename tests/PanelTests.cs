/*
 * Drives the on-screen panel through the test host and checks it against its settings. The H key
 * starts a fade-in, a hold and a fade-out timed by the Display options. H also reverses whichever
 * fade is running. The panel hides whenever a game window is open, the HUD is hidden or the player
 * is dead. Its position is a fraction of the screen, clamped so the panel stays on screen.
 */
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class PanelTests
{
    /// <summary>
    /// Presses H, then advances the engine so the key is handled in a frame before the caller
    /// asserts.
    /// </summary>
    private static void PressH(float thenSeconds)
    {
        ZInput.Press(KeyCode.H);
        Engine.Run(thenSeconds);
    }

    [Fact]
    public void HOpensItFadingInThenItHoldsAndFadesOut()
    {
        // Fade-out must start 2 s after the press, so the shown time includes the fade-in. At 3.0
        // s the panel is halfway through a 2 s fade, which gives alpha 0.5.
        Host.Boot("[Display];ShowSeconds = 2;FadeInSeconds = 1;FadeOutSeconds = 2");
        Assert.False(Host.Shown);
        PressH(0.5f);
        Assert.InRange(Host.Alpha, 0.45f, 0.55f);
        Engine.Run(0.6f);
        Assert.Equal(1f, Host.Alpha);
        Engine.Run(1.9f);
        Assert.InRange(Host.Alpha, 0.45f, 0.55f);
        Engine.Run(1.1f);
        Assert.False(Host.Shown);
    }

    [Fact]
    public void HWhileShownFadesItOutAndWhileFadingBringsItBackWithTheSameText()
    {
        Host.Boot("[Display];FadeInSeconds = 1");
        // Expects the panel to be fully shown after the respawn. Both fades then move alpha about
        // one unit per second: 0.5 after 0.5 s out, and 0.5 + 0.2 = 0.7 after H turns it back.
        Host.DieAndRespawn(Player.m_localPlayer);
        Engine.Run(4f);
        string text = Host.Label("Text");
        PressH(0.5f);
        Assert.InRange(Host.Alpha, 0.45f, 0.55f);
        PressH(0.2f);
        Assert.InRange(Host.Alpha, 0.65f, 0.75f);
        // The reversed fade must reuse the text it had, not rebuild the report.
        Assert.Equal(text, Host.Label("Text"));
        Engine.Run(0.5f);
        PressH(1.1f);
        Assert.False(Host.Shown);
    }

    [Fact]
    public void ItHidesWhileAWindowIsUpTheHudIsHiddenOrYouAreDead()
    {
        var player = Host.Boot();
        PressH(0.5f);
        var windows = new System.Action<bool>[]
        {
            v => InventoryGui.instance.m_visible = v, v => Menu.instance.m_visible = v, v => Minimap.instance.m_visible = v,
            v => TextInput.instance.m_visible = v, v => Console.instance.m_visible = v, v => Chat.instance.m_visible = v,
            v => Hud.instance.m_userHidden = v, v => Hud.instance.m_visible = !v,
        };
        foreach (var show in windows)
        {
            show(true);
            Engine.Frame();
            Assert.False(Host.Shown);
            show(false);
            Engine.Frame();
            Assert.True(Host.Shown);
        }
        // The fall hit is expected to kill the player, which must hide the panel on the next
        // frame.
        Host.Hit(player, type: HitData.HitType.Fall);
        Engine.Frame();
        Assert.False(Host.Shown);
    }

    [Fact]
    public void ItSitsAtPositionXAndYOfTheScreenKeptOnIt()
    {
        Host.Boot("[Display];PositionX = 0.25;PositionY = 0.5");
        PressH(0.1f);
        var corners = new Vector3[4];
        var panel = (RectTransform)Host.Report.transform.GetChild(0);
        panel.GetWorldCorners(corners);
        // The centre is expected at (480, 540), a quarter across and halfway up a 1920 by 1080
        // screen.
        Assert.Equal((480f, 540f), ((corners[0].x + corners[2].x) / 2f, (corners[0].y + corners[2].y) / 2f));

        Plugin.PositionX.Value = 1f;
        Engine.Frame();
        panel.GetWorldCorners(corners);
        // At PositionX 1 the right edge stops at 1920 instead of running off screen, and the
        // change applies on the next frame without a reboot.
        Assert.Equal(1920f, corners[2].x);
    }
}
