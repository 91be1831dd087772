using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OdinsRavenReturns;

// Looks around a grave for hostile creatures.
internal static class ThreatRadar
{
	// Creatures are only known where the grave's zone is loaded; each living,
	// untamed enemy of the player within ThreatRadius counts, unless ignored.
	internal static ThreatReport Around(Vector3 position, Player player)
	{
		ThreatReport report = new ThreatReport();
		if (ZoneSystem.instance == null || !ZoneSystem.instance.IsZoneLoaded(position))
		{
			return report;
		}

		report.Known = true;
		HashSet<string> ignored = Ignored();
		List<KeyValuePair<string, int>> groups = new List<KeyValuePair<string, int>>();
		List<string> prefabs = new List<string>();
		foreach (Character character in Character.GetAllCharacters())
		{
			if (character == null || character.IsDead() || character.IsTamed() || !BaseAI.IsEnemy(character, player)
				|| Vector3.Distance(character.transform.position, position) > Plugin.ThreatRadius.Value)
			{
				continue;
			}

			string prefab = Utils.GetPrefabName(character.gameObject);
			string shown = Localization.instance != null ? Localization.instance.Localize(character.m_name) : character.m_name;
			if (ignored.Contains(prefab) || ignored.Contains(shown))
			{
				continue;
			}

			report.Total++;
			report.Boss |= character.IsBoss();
			int group = groups.FindIndex(pair => pair.Key == shown);
			if (group < 0)
			{
				groups.Add(new KeyValuePair<string, int>(shown, 1));
				prefabs.Add(prefab);
			}
			else
			{
				groups[group] = new KeyValuePair<string, int>(shown, groups[group].Value + 1);
			}
		}

		// Most numerous first; the sort is stable, so on a tie the first seen stays ahead.
		foreach (int i in Enumerable.Range(0, groups.Count).OrderByDescending(i => groups[i].Value))
		{
			if (report.Hostiles.Count == 0)
			{
				report.FirstPrefab = prefabs[i];
			}

			report.Hostiles.Add(groups[i]);
		}

		return report;
	}

	// IgnoredCreatures, split on commas, trimmed, in any case.
	private static HashSet<string> Ignored()
	{
		HashSet<string> ignored = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (string name in Plugin.IgnoredCreatures.Value.Split(','))
		{
			if (name.Trim().Length > 0)
			{
				ignored.Add(name.Trim());
			}
		}

		return ignored;
	}
}
