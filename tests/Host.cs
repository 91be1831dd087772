// The host's part for the tests, as example/Program.cs does it: the stand-in game with the plug-in loaded.
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using OdinsRavenReturns;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Host
{
    public static readonly StringWriter Log = new();

    /// <summary>
    /// Console output lands in Log from the first use of Host, so tests can search what the plug-in
    /// printed.
    /// </summary>
    static Host() => System.Console.SetOut(Log);

    /// <summary>A new world, the plug-in loaded with the given lines in its .cfg file.</summary>
    public static Player Boot(string cfg = "", bool server = true)
    {
        // Each boot works in a new temporary folder, so no later test reads a .cfg written by an
        // earlier one.
        System.Environment.CurrentDirectory = Directory.CreateTempSubdirectory("orr").FullName;
        Directory.CreateDirectory("BepInEx/config");
        // Every ';' becomes a newline, so "[Display];ShowAfterRespawn = false" is a section header
        // and one setting.
        File.WriteAllText($"BepInEx/config/{Plugin.Guid}.cfg", cfg.Replace(';', '\n'));
        // JustDied is static and would outlive a test, so it is reset before the world starts.
        GraveRecords.JustDied = false;
        Log.GetStringBuilder().Clear();
        var player = Game.Boot(server: server);
        Chainloader.LoadPlugins(typeof(Plugin).Assembly);
        return player;
    }

    public static Character Spawn(string prefab, Vector3 at, int level = 1)
    {
        var c = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity).GetComponent<Character>();
        c.SetLevel(level);
        return c;
    }

    public static ItemDrop.ItemData Give(Character to, string item, int amount = 1, int quality = 1)
    {
        var data = ((Player)to).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);
        data.m_quality = quality;
        return data;
    }

    public static void Hit(Character victim, Character by = null, HitData.HitType type = HitData.HitType.EnemyHit)
    {
        var hit = new HitData { m_hitType = type, m_damage = { m_damage = 1000f } };
        if (by != null) hit.SetAttacker(by);
        victim.Damage(hit);
    }

    /// <summary>Dies where the player stands, carrying the item, and is back up at the spawn point.</summary>
    public static TombStone DieAndRespawn(Player player, Character by = null, HitData.HitType type = HitData.HitType.EnemyHit, string item = "Wood")
    {
        if (item != null) Give(player, item);
        Hit(player, by, type);
        // One frame after the hit lets the grave appear; the last one found is taken, then 3.1 s
        // of game time run.
        Engine.Frame();
        var grave = Graves().Last();
        Engine.Run(3.1f);
        return grave;
    }

    public static TombStone[] Graves() => InScene<TombStone>();
    /// <summary>
    /// FindObjectsOfTypeAll also finds prefab assets; the valid-scene check keeps only objects in
    /// the world.
    /// </summary>
    public static T[] InScene<T>() where T : Component => Resources.FindObjectsOfTypeAll<T>().Where(t => t.gameObject.scene.IsValid()).ToArray();

    /// <summary>
    /// Found by name under the inventory GUI's parent; Shown is false when it is missing or
    /// inactive.
    /// </summary>
    public static GameObject Report => Utils.FindChild(InventoryGui.instance.transform.parent, "OdinsRavenReturns")?.gameObject;
    public static bool Shown => Report != null && Report.activeSelf;
    public static float Alpha => Report.GetComponent<CanvasGroup>().alpha;
    public static string Label(string name) => Utils.FindChild(Report.transform, name).GetComponent<TMP_Text>().text;
}
