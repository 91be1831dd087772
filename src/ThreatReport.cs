using System.Collections.Generic;

namespace OdinsRavenReturns;

// What is hostile around a grave.
internal sealed class ThreatReport
{
	public bool Known;
	public int Total;
	public bool Boss;
	public readonly List<KeyValuePair<string, int>> Hostiles = new List<KeyValuePair<string, int>>();
	public string FirstPrefab = "";
}
