/*
 * Carries a grave's condensed contents between the inventory reader, the saved record and the
 * page: CopyTo writes it onto a GraveRecord, and From rebuilds it from one.
 */

namespace OdinsRavenReturns;

/// <summary>What a grave holds, for the page: how many things, how heavy, and the most impressive handful.</summary>
internal sealed class ContentsSummary
{
    public int   Items;
    public int   NotableCount;
    public float Weight;
    public int   Coins;
    public string Notable = "";

    /// <summary>Put this summary onto one of the player's grave records.</summary>
    public void CopyTo(GraveRecord r)
    {
        r.Items   = Items;
        r.Weight  = Weight;
        r.Coins   = Coins;
        r.Notable = Notable;
    }

    /// <summary>The summary a grave record already holds.</summary>
    public static ContentsSummary From(GraveRecord r)
    {
        var s = new ContentsSummary { Items = r.Items, Weight = r.Weight, Coins = r.Coins, Notable = r.Notable };
        // NotableCount isn't kept on the record, so it's recounted from the ';'-joined names:
        // "Axe;Shield" gives 2, and an empty string gives 0.
        s.NotableCount = string.IsNullOrEmpty(r.Notable) ? 0 : r.Notable.Split(';').Length;
        return s;
    }
}
