// Stand-in for the game's own assembly (Valheim's assembly_valheim): items, inventories and containers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, TwoHandedWeaponLeft, Trinket
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public float m_weight = 1f;
            public float m_maxDurability = 100f;
            public int m_maxQuality = 1;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width, m_height;

    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    /// <summary>A new stack of the item prefab; null when there is no room.</summary>
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        // Every item takes a slot of its own in this stub; the game first tops up existing stacks
        // of the same item and quality.
        if (m_inventory.Count >= m_width * m_height) return false;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    /// <summary>Moves every item that fits from the other inventory into this one.</summary>
    public void MoveAll(Inventory fromInventory)
    {
        foreach (var item in fromInventory.GetAllItems().ToList())
            if (AddItem(item)) fromInventory.RemoveItem(item);
    }

    public int NrOfItems() => m_inventory.Count;
    public float GetTotalWeight() => m_inventory.Sum(i => i.m_shared.m_weight * i.m_stack);
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public void Save(ZPackage pkg)
    {
        // Only the prefab name, stack and quality of each item are written; the game's format
        // opens with a version number and also keeps durability, grid position, crafter and more.
        pkg.Write(m_inventory.Count);
        foreach (var item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab.name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_quality);
        }
    }

    /// <summary>Rebuilds each saved item from ObjectDB by its prefab name.</summary>
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int i = 0, count = pkg.ReadInt(); i < count; i++)
        {
            string prefab = pkg.ReadString();
            int stack = pkg.ReadInt(), quality = pkg.ReadInt();
            var drop = ObjectDB.instance.GetItemPrefab(prefab);
            if (drop == null) continue;
            var item = drop.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = drop;
            item.m_stack = stack;
            item.m_quality = quality;
            m_inventory.Add(item);
        }
        Changed();
    }

    private void Changed() => m_onChanged?.Invoke();
}

/// <summary>Keeps its inventory in its ZDO's s_items, saved on every change.</summary>
public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 8, m_height = 4;
    private Inventory m_inventory;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged = Save;
    }

    public Inventory GetInventory() => m_inventory;

    private void Save()
    {
        if (!m_nview.IsValid()) return;
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_nview.GetZDO().Set(ZDOVars.s_items, pkg.GetArray());
    }
}
