/*
 * A plain holder for one remembered grave, saved as one '|'-separated line; World together with
 * Ticks is the key by which records are matched, replaced and forgotten.
 */
using UnityEngine;

namespace OdinsRavenReturns;

/// <summary>One remembered grave: where and when it was made, what killed you, and what it held.</summary>
internal sealed class GraveRecord
{
    public long    World;
    public long    Ticks;
    public Vector3 Position;
    public int     KillerLevel;
    public bool    KillerIsBoss;
    public int     Items;
    public float   Weight;
    public int     Coins;
    public string  HitType = "";
    public string  Killer = "";
    public string  KillerPrefab = "";
    public string  Notable = "";
}
