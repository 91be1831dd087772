// The host's part: brings up the stand-in game, has the stand-in BepInEx load the plug-in, and plays one death.
using System.Reflection;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

var player = Game.Boot(playerName: "Sigrid");
Chainloader.LoadPlugins(Assembly.Load("OdinsRavenReturns"));

// A few things to carry, then a walk some 60 m from the spawn point.
var inventory = player.GetInventory();
GameObject Item(string name) => ObjectDB.instance.GetItemPrefab(name);
inventory.AddItem(Item("Coins"), 57);
inventory.AddItem(Item("SwordBronze"), 1).m_quality = 3;
inventory.AddItem(Item("ShieldWood"), 1);
inventory.AddItem(Item("ArmorLeatherChest"), 1);
inventory.AddItem(Item("Hammer"), 1);
inventory.AddItem(Item("Wood"), 30);
player.transform.position += new Vector3(36f, 0f, 48f);
Engine.Run(1f);

// A two-star Greydwarf kills the player.
var deathPoint = player.transform.position;
var greydwarf = Object.Instantiate(ZNetScene.instance.GetPrefab("Greydwarf"), player.transform.position + new Vector3(3f, 0f, 4f), Quaternion.identity)
    .GetComponent<Character>();
greydwarf.SetLevel(3);
var hit = new HitData { m_hitType = HitData.HitType.EnemyHit, m_damage = { m_slash = 150f } };
hit.SetAttacker(greydwarf);
player.Damage(hit);
System.Console.WriteLine("-- Sigrid dies; she respawns a few seconds later.");

// Respawn, then the report opens by itself.
Engine.Run(7f);
var canvas = InventoryGui.instance.transform.parent;
var report = Utils.FindChild(canvas, "OdinsRavenReturns");
System.Console.WriteLine($"-- Back at the spawn point, {Utils.DistanceXZ(Player.m_localPlayer.transform.position, deathPoint):0} m from the grave. The report:");
System.Console.WriteLine(Utils.FindChild(report, "Topic").GetComponent<TMP_Text>().text);
System.Console.WriteLine(Utils.FindChild(report, "Text").GetComponent<TMP_Text>().text);

// H closes it: it fades out over FadeInSeconds.
ZInput.Press(KeyCode.H);
Engine.Run(1f);
System.Console.WriteLine($"-- H pressed: the report is {(report.gameObject.activeSelf ? "still open" : "closed")}.");
