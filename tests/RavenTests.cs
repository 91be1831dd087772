/*
 * Checks the raven shown at the local player's grave after a death and respawn. It perches above
 * the grave, facing the player, over a flickering blue light. It caws on an interval at a volume
 * that drops with distance, and only within a band of distances. Its config switches apply within
 * a frame. Emptying the grave removes the raven and plays a despawn effect.
 */
using System.Linq;
using System.Reflection;
using OdinsRavenReturns;
using UnityEngine;
using Xunit;

public class RavenTests
{
    // Dies 10 m north of the spawn point, where the player is back up.
    private static TombStone GraveTenMetresAway(string cfg = "")
    {
        var player = Host.Boot(cfg);
        player.transform.position += new Vector3(0f, 0f, 10f);
        return Host.DieAndRespawn(player);
    }

    /// <summary>
    /// Every AudioSource in the scene is counted as a caw, so the emptiness checks need earlier caw
    /// sources to be gone.
    /// </summary>
    private static AudioSource[] Caws() => Host.InScene<AudioSource>();

    [Fact]
    public void HuginsModelPerchesOnYourGraveWithoutHisPartsTurnedTowardsYouOverAFlickeringBlueLight()
    {
        var grave = GraveTenMetresAway();
        Engine.Run(2f);
        // The model is found as the only Animator in the scene. Its root is the raven object.
        var raven = Assert.Single(Host.InScene<Animator>()).transform.root;
        Assert.Equal("OdinsRavenReturns_Raven", raven.name);
        // Copied scripts, colliders and rigidbodies must be stripped so the model does nothing but
        // sit.
        Assert.DoesNotContain(raven.GetComponentsInChildren<Component>(true), c => c is MonoBehaviour or Collider or Rigidbody);
        Assert.Null(Utils.FindChild(raven, "exclamation"));
        Assert.Equal((new Vector3(0f, 0.3f, 0f), new Vector3(0.8f, 0.8f, 0.8f)), (raven.GetChild(0).localPosition, raven.GetChild(0).localScale));
        Assert.Equal(grave.transform.position + Vector3.up * 1.5f, raven.position);
        var toPlayer = Player.m_localPlayer.transform.position - raven.position;
        // The facing is compared on the horizontal plane only, within 15 degrees.
        Assert.InRange(Vector3.Angle(raven.forward, new Vector3(toPlayer.x, 0f, toPlayer.z)), 0f, 15f);

        var glow = Assert.Single(Host.InScene<Light>());
        float before = glow.intensity;
        Engine.Frame();
        // A changed intensity after one frame is taken as the flicker.
        Assert.NotEqual(before, glow.intensity);
        Assert.Equal((0.55f, 0.75f, 1f), (glow.color.r, glow.color.g, glow.color.b));
    }

    [Fact]
    public void ItCawsWithinCawDistanceButNotBesideItQuieterFurtherOffAndLogsTheFirstCaw()
    {
        // Clears the private static flag through reflection so the first-caw log line appears even
        // if an earlier test already cawed.
        typeof(RavenGuard).GetField("_reportedCaw", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        GraveTenMetresAway("[Raven];CawInterval = 5");
        Engine.Run(3.5f);
        var first = Assert.Single(Caws());
        Assert.Equal("sfx_crow(Clone)", first.name);
        // Expected volume is 0.8 × (1 − 0.6 × √(d / 120)). At 10 m this is 0.8 × (1 − 0.173) ≈
        // 0.66, matching the logged loudness 0.83 times 0.8.
        Assert.Equal(0.8f * (1f - 0.6f * Mathf.Sqrt(10f / 120f)), first.volume, 3);
        Assert.Matches(@"First caw \(10 m away, loudness 0.83\): playing=True, clip=crow_caw\d, volume=0.66", Host.Log.ToString());

        var me = Player.m_localPlayer.transform;
        // Moving 90 m south puts the player 100 m from the grave, so the volume becomes 0.8 × (1 −
        // 0.548) ≈ 0.36.
        me.position += new Vector3(0f, 0f, -90f);
        Engine.Run(7f);
        Assert.Equal(0.8f * (1f - 0.6f * Mathf.Sqrt(100f / 120f)), Caws().Last(c => c.clip != null).volume, 3);
        foreach (var away in new[] { 96.5f, 133f })
        {
            // The first step leaves the player 3.5 m from the grave, too close to caw. The second
            // leaves 129.5 m, beyond the 120 m range. Neither gets a caw over 17 s.
            me.position += new Vector3(0f, 0f, away);
            Engine.Run(17f);
            Assert.Empty(Caws());
        }
    }

    [Fact]
    public void RavenGlowAndCawSwitchedOffTakeEffectAtOnce()
    {
        GraveTenMetresAway();
        Engine.Run(1f);
        Plugin.ShowRaven.Value = false;
        Plugin.ShowGlow.Value = false;
        Plugin.Caw.Value = false;
        // One frame must be enough for all three switches to take effect.
        Engine.Frame();
        Assert.Empty(Host.InScene<Animator>());
        Assert.Empty(Host.InScene<Light>());
        Engine.Run(30f);
        Assert.Empty(Caws());
        Plugin.ShowRaven.Value = true;
        Engine.Frame();
        Assert.Single(Host.InScene<Animator>());
    }

    [Fact]
    public void EmptyingTheGraveSendsTheRavenOffWithHuginsDespawnEffect()
    {
        var grave = GraveTenMetresAway();
        Engine.Run(1f);
        grave.Interact(Player.m_localPlayer);
        Engine.Frame();
        // Unity's overloaded equality treats the destroyed grave as null.
        Assert.True(grave == null);
        Assert.Empty(Host.InScene<Animator>());
        Assert.Empty(Host.InScene<Light>());
        // FindObjectsOfTypeAll also returns prefab assets. A valid scene limits the match to a
        // spawned effect.
        Assert.Contains(Resources.FindObjectsOfTypeAll<Transform>(), t => t.name == "vfx_raven_despawn(Clone)" && t.gameObject.scene.IsValid());
    }
}
