// Stand-in for the game's own assembly (Valheim's assembly_valheim): the game, its world and the stand-in-only boot.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfile
{
    private readonly long m_playerID;
    private readonly string m_playerName;
    private Dictionary<string, string> m_customData = new();

    public PlayerProfile(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name;
    }

    public long GetPlayerID() => m_playerID;
    public string GetName() => m_playerName;
    public void SavePlayerData(Player player) => m_customData = new Dictionary<string, string>(player.m_customData);
    public void LoadPlayerData(Player player) => player.m_customData = new Dictionary<string, string>(m_customData);
}

public class Game : MonoBehaviour
{
    public static Game instance;

    public GameObject m_playerPrefab;
    public Vector3 m_spawnPoint;
    public float m_respawnDelay = 3f;
    private PlayerProfile m_playerProfile;
    private float m_respawnAt = -1f;

    private void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    internal void OnLocalPlayerDied(Player player)
    {
        m_playerProfile.SavePlayerData(player);
        m_respawnAt = Time.time + m_respawnDelay;
    }

    private void Update()
    {
        if (m_respawnAt >= 0f && Time.time >= m_respawnAt)
        {
            m_respawnAt = -1f;
            SpawnPlayer();
        }
        // The camera sits behind the local player, looking their way.
        var player = Player.m_localPlayer;
        var camera = Utils.GetMainCamera();
        if (player == null || camera == null) return;
        camera.transform.rotation = player.transform.rotation;
        // A player at (40, 32, -20) facing +z puts the camera at (40, 34, -23).
        camera.transform.position = player.transform.position - player.transform.forward * 3f + Vector3.up * 2f;
    }

    private Player SpawnPlayer()
    {
        var player = Instantiate(m_playerPrefab, m_spawnPoint, Quaternion.identity).GetComponent<Player>();
        player.SetPlayerID(m_playerProfile.GetPlayerID(), m_playerProfile.GetName());
        m_playerProfile.LoadPlayerData(player);
        Player.m_localPlayer = player;
        return player;
    }

    /// <summary>
    /// Stand-in only: a new scene with a world as the game has it after you choose a character and a world, the local
    /// player standing at the spawn point. A client (server false) sees only the zones loaded around it.
    /// </summary>
    public static Player Boot(string playerName = "Viking", long playerID = 1001, long worldID = 4242, bool server = true)
    {
        Engine.Clear();
        var world = new GameObject("_GameMain");
        var net = world.AddComponent<ZNet>();
        net.m_isServer = server;
        // Boot starts the net clock at 5800 seconds, which EnvMan.GetDay reads as day 3 with its
        // 1800-second days.
        net.SetNetTime(3 * 1800 + 400);
        ZNet.World = new World { m_uid = worldID };
        world.AddComponent<ZNetScene>().m_prefabs = StandInAssets.Prefabs;
        world.AddComponent<ObjectDB>().m_items = StandInAssets.Items;
        world.AddComponent<ZoneSystem>();
        world.AddComponent<EnvMan>();
        world.AddComponent<Tutorial>().m_ravenPrefab = StandInAssets.Ravens;
        Localization.instance = new Localization();
        WorldGenerator.instance = new WorldGenerator();

        var gui = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
        foreach (var window in new[] { typeof(Hud), typeof(InventoryGui), typeof(Chat), typeof(Menu), typeof(Minimap), typeof(TextInput), typeof(Console) })
            new GameObject(window.Name, typeof(RectTransform), window).transform.SetParent(gui.transform, false);
        var grid = new GameObject("PlayerGrid", typeof(RectTransform), typeof(InventoryGrid));
        grid.transform.SetParent(InventoryGui.instance.transform, false);
        grid.GetComponent<InventoryGrid>().m_elementPrefab = StandInAssets.Element;
        InventoryGui.instance.m_playerGrid = grid.GetComponent<InventoryGrid>();
        new GameObject("Main Camera", typeof(Camera));

        var game = world.AddComponent<Game>();
        game.m_playerPrefab = StandInAssets.PlayerPrefab;
        game.m_spawnPoint = new Vector3(40f, 32f, -20f);
        game.m_playerProfile = new PlayerProfile(playerID, playerName);
        var player = game.SpawnPlayer();
        game.Update();
        return player;
    }
}

public class ZoneSystem : MonoBehaviour
{
    private const float ZoneSize = 64f;

    public static ZoneSystem instance;

    public float m_waterLevel = 30f;
    public int m_activeArea = 2;

    private void Awake() => instance = this;

    /// <summary>Zones are loaded within m_activeArea zones of the reference position.</summary>
    public bool IsZoneLoaded(Vector3 point)
    {
        Vector3 reference = ZNet.instance.GetReferencePosition();
        // Unlike the game, which checks the zones it has actually loaded, this stub decides by
        // distance in whole 64-unit zones: with the reference at (40, -20) its zone is (1, 0), so
        // a point at x 200 (zone 3) counts as loaded and one at x 250 (zone 4) does not.
        return Mathf.Abs(Zone(point.x) - Zone(reference.x)) <= m_activeArea && Mathf.Abs(Zone(point.z) - Zone(reference.z)) <= m_activeArea;
    }

    private static int Zone(float coordinate) => (int)System.Math.Floor((coordinate + ZoneSize / 2f) / ZoneSize);
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public long m_dayLengthSec = 1800;

    private void Awake() => instance = this;

    public int GetDay(double time) => (int)(time / m_dayLengthSec);
}

public class Heightmap
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

/// <summary>A plain rule: rings of biomes out from the world's centre, the far north and south at the edge, sea beyond.</summary>
public class WorldGenerator
{
    public static WorldGenerator instance;

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        float r = Mathf.Sqrt(point.x * point.x + point.z * point.z);
        if (r > 10000f) return Heightmap.Biome.Ocean;
        if (r > 8000f) return point.z > 0f ? Heightmap.Biome.DeepNorth : Heightmap.Biome.AshLands;
        Heightmap.Biome[] rings = { Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands };
        // Unlike the game's noise-shaped biomes, each ring here is 1400 units wide: a radius of
        // 3000 gives index 2, Swamp, and Mistlands spans 7000 to 8000.
        return rings[Mathf.Min((int)(r / 1400f), rings.Length - 1)];
    }
}

/// <summary>English: $keys are replaced by their words, and an unknown key comes back as [key].</summary>
public class Localization
{
    private static readonly Dictionary<string, string> English = new()
    {
        ["$item_coins"] = "Coins", ["$item_sword_bronze"] = "Bronze sword", ["$item_shield_wood"] = "Wood shield",
        ["$item_chest_leather"] = "Leather tunic", ["$item_helmet_leather"] = "Leather helmet", ["$item_hammer"] = "Hammer",
        ["$item_wood"] = "Wood", ["$item_bow"] = "Crude bow", ["$item_beltstrength"] = "Megingjord",
        ["$enemy_greydwarf"] = "Greydwarf", ["$enemy_greydwarfbrute"] = "Greydwarf brute", ["$enemy_troll"] = "Troll",
        ["$enemy_skeleton"] = "Skeleton", ["$enemy_deer"] = "Deer", ["$enemy_wolf"] = "Wolf", ["$enemy_eikthyr"] = "Eikthyr",
        ["$biome_meadows"] = "Meadows", ["$biome_blackforest"] = "Black Forest", ["$biome_swamp"] = "Swamp",
        ["$biome_mountain"] = "Mountain", ["$biome_plains"] = "Plains", ["$biome_mistlands"] = "Mistlands",
        ["$biome_ashlands"] = "Ashlands", ["$biome_ocean"] = "Ocean",
    };

    public static Localization instance;

    public string Localize(string text) => Regex.Replace(text, @"\$\w+", m => English.TryGetValue(m.Value, out var word) ? word : "[" + m.Value + "]");
}

public class Tutorial : MonoBehaviour
{
    public static Tutorial instance;

    public GameObject m_ravenPrefab;

    private void Awake() => instance = this;
}
