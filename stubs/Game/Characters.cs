// Stand-in for the game's own assembly (Valheim's assembly_valheim): characters, the player, hits and graves.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, MountainMonsters, SeaMonsters, Boss }

    private static readonly List<Character> s_characters = new();

    public string m_name = "";
    public Faction m_faction;
    public bool m_boss;
    public float m_health = 100f;
    protected HitData m_lastHit;
    private int m_level = 1;
    private bool m_tamed;
    private bool m_dead;

    protected virtual void Awake() => s_characters.Add(this);
    protected virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public int GetLevel() => m_level;
    /// <summary>
    /// Only stores the level in this stub; in the game the level also goes into the creature's ZDO
    /// and raises its maximum health.
    /// </summary>
    public void SetLevel(int level) => m_level = level;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_tamed;
    public void SetTamed(bool tamed) => m_tamed = tamed;
    public Faction GetFaction() => m_faction;
    public bool IsDead() => m_dead;

    /// <summary>Takes the hit's damage; at no health left the character dies.</summary>
    public void Damage(HitData hit)
    {
        if (m_dead) return;
        m_lastHit = hit;
        // The hit's total comes off health unchanged here; the game first applies blocking, armor
        // and the character's damage modifiers.
        m_health -= hit.GetTotalDamage();
        if (m_health > 0f) return;
        m_dead = true;
        OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath() => ZNetScene.instance.Destroy(gameObject);
}

public class BaseAI : MonoBehaviour
{
    /// <summary>Different factions where one is the players'; passive animals and tamed creatures are no one's enemy.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == b || a.IsTamed() || b.IsTamed()) return false;
        Character.Faction fa = a.GetFaction(), fb = b.GetFaction();
        if (fa == fb || fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg) return false;
        return fa == Character.Faction.Players || fb == Character.Faction.Players;
    }
}

public class HitData
{
    public enum HitType
    {
        Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart,
        Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean, Incinerator, DrawBridge, AshlandsLava
    }

    public struct DamageTypes
    {
        public float m_damage, m_slash;
        public float GetTotalDamage() => m_damage + m_slash;
    }

    public DamageTypes m_damage;
    public HitType m_hitType;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public void SetAttacker(Character attacker) => m_attacker = attacker.GetComponent<ZNetView>().GetZDO().m_uid;

    /// <summary>The attacker while it is still in the scene.</summary>
    public Character GetAttacker()
    {
        if (m_attacker.IsNone() || ZNetScene.instance == null) return null;
        var go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new();
    public GameObject m_tombstone;
    public float m_maxCarryWeight = 300f;
    private Inventory m_inventory;
    private long m_playerID;
    private string m_playerName = "";

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name;
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Inventory GetInventory() => m_inventory;
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    /// <summary>Leaves a grave at the body holding all it carried; the local player respawns a few seconds later.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath()
    {
        if (m_inventory.NrOfItems() > 0)
        {
            var grave = Instantiate(m_tombstone, transform.position, transform.rotation);
            grave.GetComponent<Container>().GetInventory().MoveAll(m_inventory);
            grave.GetComponent<TombStone>().Setup(m_playerName, m_playerID);
        }
        if (this == m_localPlayer) Game.instance.OnLocalPlayerDied(this);
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class TombStone : MonoBehaviour
{
    private ZNetView m_nview;
    private Container m_container;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_container = GetComponent<Container>();
    }

    /// <summary>A grave below the water level floats.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (m_nview.IsValid() && transform.position.y < ZoneSystem.instance.m_waterLevel) m_nview.GetZDO().Set(ZDOVars.s_inWater, true);
    }

    /// <summary>An emptied grave goes.</summary>
    private void Update()
    {
        if (m_nview.IsValid() && m_container.GetInventory().NrOfItems() == 0) ZNetScene.instance.Destroy(gameObject);
    }

    /// <summary>Stamps the owner and the time of death, in world seconds times 10^7.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(string ownerName, long ownerUID)
    {
        var zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_ownerName, ownerName);
        zdo.Set(ZDOVars.s_owner, ownerUID);
        zdo.Set(ZDOVars.s_timeOfDeath, (long)(ZNet.instance.GetTimeSeconds() * 1e7));
    }

    /// <summary>The owner takes everything that fits into their pack.</summary>
    public bool Interact(Player user)
    {
        // A player other than the owner is just turned away here; in the game they get the grave's
        // container opened instead.
        if (m_nview.GetZDO().GetLong(ZDOVars.s_owner) != user.GetPlayerID()) return false;
        user.GetInventory().MoveAll(m_container.GetInventory());
        return true;
    }
}
