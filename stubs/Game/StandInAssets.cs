// Stand-in only, for the game's own assets: its prefabs, built once and kept out of the scene as assets are.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class StandInAssets
{
    internal static readonly List<GameObject> Prefabs = new();
    internal static readonly List<GameObject> Items = new();
    internal static readonly GameObject PlayerPrefab, Ravens, Element;

    /// <summary>
    /// A static constructor runs once, on first use of any member, so every Boot shares these same
    /// prefab objects, and any change a run makes to them carries into later runs.
    /// </summary>
    static StandInAssets()
    {
        var grave = Asset("Player_tombstone");
        grave.AddComponent<ZNetView>();
        var container = grave.AddComponent<Container>();
        container.m_name = "Grave";
        container.m_height = 5;
        grave.AddComponent<TombStone>();
        var stone = Child(grave, "model").AddComponent<Collider>();
        stone.center = new Vector3(0f, 0.75f, 0f);
        stone.size = new Vector3(1f, 1.5f, 0.5f);
        Prefabs.Add(grave);

        PlayerPrefab = Creature<Player>("Player", "Human", Character.Faction.Players, 100f);
        PlayerPrefab.GetComponent<Player>().m_tombstone = grave;
        Creature<Character>("Greydwarf", "$enemy_greydwarf", Character.Faction.ForestMonsters, 40f);
        Creature<Character>("Greydwarf_Elite", "$enemy_greydwarfbrute", Character.Faction.ForestMonsters, 150f);
        Creature<Character>("Troll", "$enemy_troll", Character.Faction.ForestMonsters, 600f);
        Creature<Character>("Skeleton", "$enemy_skeleton", Character.Faction.Undead, 60f);
        Creature<Character>("Deer", "$enemy_deer", Character.Faction.AnimalsVeg, 10f);
        Creature<Character>("Wolf", "$enemy_wolf", Character.Faction.MountainMonsters, 80f);
        Creature<Character>("Eikthyr", "$enemy_eikthyr", Character.Faction.Boss, 500f).GetComponent<Character>().m_boss = true;

        var crow = Asset("Crow");
        crow.AddComponent<RandomFlyingBird>().m_randomNoise.m_effectPrefabs = Effect(Sound("sfx_crow", "crow_caw1", "crow_caw2"));
        Prefabs.Add(crow);

        // Munin first: the plug-in has to pick Hugin out.
        Ravens = Asset("Ravens");
        var talk = Effect(Sound("sfx_raven_talk", "raven_talk"));
        var leave = Effect(Asset("vfx_raven_despawn"));
        foreach (var munin in new[] { true, false })
        {
            var bird = Child(Ravens, munin ? "Munin" : "Hugin");
            bird.transform.localPosition = new Vector3(munin ? 1.5f : -1.5f, 0f, 0f);
            var raven = bird.AddComponent<Raven>();
            raven.m_isMunin = munin;
            raven.m_idleEffect.m_effectPrefabs = talk;
            raven.m_despawnEffect.m_effectPrefabs = leave;
            raven.m_visual = Child(bird, "visual");
            raven.m_visual.transform.localPosition = new Vector3(0f, 0.3f, 0f);
            raven.m_visual.transform.localScale = Vector3.one * (munin ? 0.7f : 0.8f);
            raven.m_visual.AddComponent<Animator>();
            raven.m_visual.AddComponent<Collider>();
            raven.m_visual.AddComponent<Rigidbody>();
            raven.m_visual.AddComponent<CharacterAnimEvent>();
            raven.m_exclamation = Child(raven.m_visual, "exclamation");
        }

        Item("Coins", "$item_coins", ItemDrop.ItemData.ItemType.Misc, 0.1f, 1);
        Item("SwordBronze", "$item_sword_bronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, 0.8f, 4);
        Item("Bow", "$item_bow", ItemDrop.ItemData.ItemType.Bow, 1f, 4);
        Item("ShieldWood", "$item_shield_wood", ItemDrop.ItemData.ItemType.Shield, 4f, 3);
        Item("ArmorLeatherChest", "$item_chest_leather", ItemDrop.ItemData.ItemType.Chest, 5f, 4);
        Item("HelmetLeather", "$item_helmet_leather", ItemDrop.ItemData.ItemType.Helmet, 1f, 4);
        Item("BeltStrength", "$item_beltstrength", ItemDrop.ItemData.ItemType.Utility, 1f, 1);
        Item("Hammer", "$item_hammer", ItemDrop.ItemData.ItemType.Tool, 2f, 1);
        Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 2f, 1);

        // The game's tooltip: a panel holding the Topic and Text labels, carried by the inventory's elements.
        var tooltip = Asset("InventoryTooltip", true);
        var panel = Child(tooltip, "Bkg", true);
        panel.AddComponent<Graphic>();
        ((RectTransform)panel.transform).sizeDelta = new Vector2(320f, 100f);
        Child(panel, "Topic", true).AddComponent<TMP_Text>().fontSize = 20f;
        Child(panel, "Text", true).AddComponent<TMP_Text>();
        Element = Asset("InventoryElement", true);
        Element.AddComponent<UITooltip>().m_tooltipPrefab = tooltip;
    }

    private static GameObject Asset(string name, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.m_asset = true;
        return go;
    }

    private static GameObject Child(GameObject parent, string name, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static GameObject Creature<T>(string prefab, string name, Character.Faction faction, float health) where T : Character
    {
        var go = Asset(prefab);
        go.AddComponent<ZNetView>();
        var character = go.AddComponent<T>();
        character.m_name = name;
        character.m_faction = faction;
        character.m_health = health;
        Prefabs.Add(go);
        return go;
    }

    private static void Item(string prefab, string name, ItemDrop.ItemData.ItemType type, float weight, int maxQuality)
    {
        var go = Asset(prefab);
        var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = name;
        shared.m_itemType = type;
        shared.m_weight = weight;
        shared.m_maxQuality = maxQuality;
        Items.Add(go);
    }

    private static GameObject Sound(string name, params string[] clips)
    {
        var go = Asset(name);
        var source = go.AddComponent<AudioSource>();
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.maxDistance = 30f;
        var sfx = go.AddComponent<ZSFX>();
        // Each clip lasts 1.2 seconds, so a sound's AudioSource reports isPlaying for 1.2 seconds
        // after ZSFX starts it.
        sfx.m_audioClips = System.Array.ConvertAll(clips, c => new AudioClip(c, 1.2f));
        sfx.m_volume = 0.8f;
        return go;
    }

    private static EffectList.EffectData[] Effect(GameObject prefab) => new[] { new EffectList.EffectData { m_prefab = prefab } };
}
