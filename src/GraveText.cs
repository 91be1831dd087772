/*
 * Builds the rich-text report for the raven panel from a list of graves and the local player. Body
 * is the entry point: it clears a shared StringBuilder, scans threats once per listed grave, adds
 * an optional remark, then calls AppendGrave for each listed grave. AppendGrave writes that
 * grave's where, died, contents, carry and nearby lines into the same builder. Cause, Biome,
 * Distance, Ago, Bearing, Compass and Side turn raw values into short phrases. Display limits come
 * from the static config entries on Plugin.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace OdinsRavenReturns
{
    /// <summary>
    /// Formats the report.
    /// </summary>
    internal static class GraveText
    {
        /// <summary>
        /// These colours go into Unity rich-text colour tags: ValueColor for facts, FlavorColor for
        /// the remark, NoteColor for asides, and DangerColor or SafeColor for the carry and threat
        /// verdicts.
        /// </summary>
        private const string ValueColor = "orange";
        private const string FlavorColor = "#B9B3A8";
        private const string NoteColor = "#B0B0B0";
        private const string DangerColor = "#FF6A55";
        private const string SafeColor = "#9BD86E";

        /// <summary>
        /// One builder is shared by Body and AppendGrave. Body clears it first and returns a string
        /// built from it, so AppendGrave only produces useful output when called from inside Body.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder();

        /// <summary>
        /// With zero graves the title speaks for the raven instead. With three graves it reads
        /// "Your graves (3)".
        /// </summary>
        internal static string Title(List<GraveInfo> graves)
        {
            if (graves.Count == 0) return "Odin's raven";
            if (graves.Count == 1) return "Your grave";
            return string.Format("Your graves ({0})", graves.Count);
        }

        internal static string Body(List<GraveInfo> graves, Player player, int seed)
        {
            Sb.Clear();
            // Only the first MaxGraves graves are listed. For example, 5 graves with MaxGraves at
            // 3 gives shown = 3.
            int shown = Mathf.Min(graves.Count, Plugin.MaxGraves.Value);

            // Threat scanning is the expensive part, so do it once and reuse it for the remark,
            // which only needs to know about the newest grave.
            var threats = new ThreatReport[shown];
            // A grave that is not live gets an empty ThreatReport rather than a radar scan.
            for (int i = 0; i < shown; i++)
                threats[i] = graves[i].Live ? ThreatRadar.Around(graves[i].Position, player) : new ThreatReport();

            if (Plugin.ShowFlavor.Value)
            {
                Sb.Append("<i><color=").Append(FlavorColor).Append('>');
                // When no grave is listed, the remark gets null in place of a threat report.
                Sb.Append(Remarks.Pick(graves, shown > 0 ? threats[0] : null, player, seed));
                Sb.Append("</color></i>\n");
            }

            // The remark is added before this check, so even the "no graves" report can open with
            // it.
            if (graves.Count == 0)
            {
                Sb.Append("\n<color=").Append(NoteColor).Append(">No graves of yours in this world. The raven only knows the ones dug in this world, by this ");
                Sb.Append("character.</color>");
                return Sb.ToString();
            }

            // Index 0 is labelled "Newest", so the list has to arrive newest first.
            for (int i = 0; i < shown; i++)
                AppendGrave(graves[i], i, shown, graves.Count, threats[i], player);

            if (graves.Count > shown)
            {
                // Continuing the example, 5 graves with 3 shown adds "And 2 older graves not
                // listed".
                int more = graves.Count - shown;
                Sb.Append("\n<color=").Append(NoteColor).Append(">And ").Append(more).Append(more == 1 ? " older grave" : " older graves")
                  .Append(" not listed. See MaxGraves.</color>");
            }

            return Sb.ToString();
        }

        /// <summary>
        /// The shown and total counts control the Newest/Older/Oldest header. With 5 graves and 3
        /// shown, index 2 reads "Older", because the real oldest grave is not listed.
        /// </summary>
        private static void AppendGrave(GraveInfo g, int index, int shown, int total, ThreatReport threat, Player player)
        {
            Sb.Append('\n');
            if (shown > 1)
                Sb.Append("<b>").Append(index == 0 ? "Newest" : index == total - 1 ? "Oldest" : "Older").Append("</b>\n");

            Vector3 me = player.transform.position;
            // Height is dropped so distance, bearing and side are measured on the ground plane.
            Vector3 delta = g.Position - me;
            delta.y = 0f;
            float dist = delta.magnitude;

            Sb.Append("Where: ");
            // Within 6 m, the compass and side phrases are left out.
            if (dist < 6f)
            {
                Sb.Append("<color=").Append(ValueColor).Append(">right here</color>");
            }
            else
            {
                Sb.Append("<color=").Append(ValueColor).Append('>').Append(Distance(dist)).Append(' ').Append(Compass(Bearing(delta))).Append("</color>");
                string side = Side(delta);
                if (side != null) Sb.Append(", ").Append(side);
            }

            string biome = Biome(g.Position);
            if (biome != null) Sb.Append(", in the <color=").Append(ValueColor).Append('>').Append(biome).Append("</color>");
            Sb.Append('\n');

            Sb.Append("Died: ");
            // Without a network instance or a recorded time, the line falls back to "a while ago".
            if (ZNet.instance != null && g.Ticks > 0)
            {
                // Ticks are in 100-nanosecond units, so dividing by 1e7 gives seconds, which are
                // then compared with the world clock.
                double sec = g.Ticks / 1e7;
                Sb.Append("<color=").Append(ValueColor).Append('>').Append(Ago(ZNet.instance.GetTimeSeconds() - sec)).Append("</color>");
                if (EnvMan.instance != null)
                    Sb.Append(" (day ").Append(EnvMan.instance.GetDay(sec)).Append(')');
            }
            else
            {
                Sb.Append("<color=").Append(ValueColor).Append(">a while ago</color>");
            }
            // A null cause adds nothing after the time.
            string cause = Cause(g.Record);
            if (cause != null) Sb.Append(". ").Append(cause);
            Sb.Append('\n');

            if (Plugin.ShowContents.Value && g.Contents != null)
            {
                ContentsSummary c = g.Contents;
                Sb.Append(g.Live ? "Holds: " : "Held: ");
                Sb.Append("<color=").Append(ValueColor).Append('>').Append(c.Items).Append(c.Items == 1 ? " item" : " items").Append("</color>, ");
                Sb.Append("<color=").Append(ValueColor).Append('>').Append(Mathf.RoundToInt(c.Weight)).Append(" weight</color>");
                if (c.Coins > 0) Sb.Append(", <color=").Append(ValueColor).Append('>').Append(c.Coins).Append(" coins</color>");
                if (!g.Live) Sb.Append(" <color=").Append(NoteColor).Append(">(when you died)</color>");
                Sb.Append('\n');

                // Notable gear is stored as a semicolon-separated string. With 6 names and
                // NotableItems at 4, four names are printed followed by "and 2 more".
                int notable = Plugin.NotableItems.Value;
                if (notable > 0 && !string.IsNullOrEmpty(c.Notable))
                {
                    string[] names = c.Notable.Split(';');
                    int take = Mathf.Min(notable, names.Length);
                    Sb.Append("Gear: <color=").Append(ValueColor).Append('>').Append(string.Join(", ", names, 0, take)).Append("</color>");
                    if (names.Length > take) Sb.Append(" and ").Append(names.Length - take).Append(" more");
                    Sb.Append('\n');
                }

                if (g.Live)
                {
                    // Over the carry limit means you can't pull it all out in one go. That's worth
                    // knowing before you walk the full distance.
                    float over = player.GetInventory().GetTotalWeight() + c.Weight - player.GetMaxCarryWeight();
                    Sb.Append("Carry: ");
                    // For example, carrying 250 with an 80-weight grave and a 300 limit gives over
                    // = 30, shown as "30 over your limit". CeilToInt turns 29.2 into 30.
                    if (over <= 0f)
                        Sb.Append("<color=").Append(SafeColor).Append(">it all fits</color>\n");
                    else
                        Sb.Append("<color=").Append(DangerColor).Append('>').Append(Mathf.CeilToInt(over)).Append(" over your limit</color>\n");
                }
            }

            Sb.Append("Nearby: ");
            // Three outcomes are possible: the scan is unknown, the total is zero, or the hostiles
            // are named.
            if (!threat.Known)
                Sb.Append("<color=").Append(NoteColor).Append(">too far for the raven to report</color>");
            else if (threat.Total == 0)
                Sb.Append("<color=").Append(SafeColor).Append(">nothing hostile</color>");
            else
            {
                Sb.Append("<color=").Append(DangerColor).Append('>');
                for (int i = 0; i < threat.Hostiles.Count; i++)
                {
                    // At most three hostile kinds are named, each followed by "xN" when more than
                    // one is present.
                    if (i == 3) { Sb.Append(" and more"); break; }
                    if (i > 0) Sb.Append(", ");
                    Sb.Append(threat.Hostiles[i].Key);
                    if (threat.Hostiles[i].Value > 1) Sb.Append(" x").Append(threat.Hostiles[i].Value);
                }
                Sb.Append("</color>");
            }
            Sb.Append('\n');

            if (g.InWater)
                Sb.Append("<color=").Append(NoteColor).Append(">It's floating. Bring a boat.</color>\n");
        }

        // -------------------------------------------------------------------
        // Cause of death
        // -------------------------------------------------------------------

        internal static string Cause(GraveRecord r)
        {
            // A null record gives null, and the caller then prints no cause.
            if (r == null) return null;

            // A named killer (a mob or a player) always reads better than the damage type.
            if (!string.IsNullOrEmpty(r.Killer))
            {
                // A killer whose prefab is "Player" is named with no article and no stars.
                if (r.KillerPrefab == "Player") return "Killed by <color=" + ValueColor + ">" + r.Killer + "</color>";
                // Stars are level minus one: level 2 gives " (1 star)", level 3 gives " (2
                // stars)", and level 1 gives nothing. Bosses drop both the stars and the article.
                string stars = r.KillerLevel > 1 ? string.Format(" ({0} star{1})", r.KillerLevel - 1, r.KillerLevel > 2 ? "s" : "") : "";
                if (r.KillerIsBoss) return "Killed by <color=" + ValueColor + ">" + r.Killer + "</color>";
                return "Killed by " + Article(r.Killer) + " <color=" + ValueColor + ">" + r.Killer + "</color>" + stars;
            }

            // With no named killer, the damage type string chooses the phrase. Any unlisted type
            // falls to the default.
            switch (r.HitType)
            {
                case "EnemyHit": return "Killed by something you didn't see";
                case "PlayerHit": return "Killed by another viking";
                case "Fall": return "Fell from a height";
                case "Drowning": return "Drowned";
                case "Burning": return "Burned to death";
                case "Freezing": return "Froze to death";
                case "Poisoned": return "Poisoned";
                case "Water": return "Taken by the water";
                case "Smoke": return "Choked on smoke";
                case "EdgeOfWorld": return "Fell off the edge of the world";
                case "Impact": return "Hit by something heavy";
                case "Cart": return "Run over by a cart";
                case "Tree": return "Flattened by a falling tree";
                case "Self": return "Killed by your own hand";
                case "Structural": return "Crushed by a falling building";
                case "Turret": return "Shot by a turret";
                case "Boat": return "Hit by a boat";
                case "Stalagtite": return "Struck by a falling stalactite";
                case "Catapult": return "Hit by a catapult";
                case "CinderFire": return "Burned by cinder fire";
                case "AshlandsOcean": return "Boiled in the Ashlands sea";
                case "Incinerator": return "Fed to an incinerator";
                case "DrawBridge": return "Flattened by a drawbridge";
                case "AshlandsLava": return "Fell into lava";
                // An empty hit type yields no cause line at all, unlike an unknown type.
                case "": return null;
                default: return "Died of causes unknown";
            }
        }

        private static string Article(string name)
        {
            // Only the first letter is checked, so "Eikthyr" gets "an" and "Greydwarf" gets "a".
            return name.Length > 0 && "AEIOUaeiou".IndexOf(name[0]) >= 0 ? "an" : "a";
        }

        // -------------------------------------------------------------------
        // Times, places, directions
        // -------------------------------------------------------------------

        private static string Biome(Vector3 pos)
        {
            // Returns null when the world generator or localization is not up, or when the
            // position has no biome.
            if (WorldGenerator.instance == null || Localization.instance == null) return null;
            Heightmap.Biome b = WorldGenerator.instance.GetBiome(pos);
            if (b == Heightmap.Biome.None) return null;
            string loc = Localization.instance.Localize("$biome_" + b.ToString().ToLower());
            return loc.StartsWith("[") ? b.ToString() : loc; // unloaded key comes back as [$biome_x]
        }

        // Rounds to the nearest 5 m so the distance doesn't wobble as you walk.
        private static string Distance(float metres)
        {
            // Below 1000 m, 737 m becomes 737/5 = 147.4, rounds to 147, then times 5 gives "735
            // m". From 1000 m up it switches to one decimal, so 1500 gives "1.5 km".
            if (metres < 1000f) return string.Format("{0} m", Mathf.RoundToInt(metres / 5f) * 5);
            return string.Format("{0:0.0} km", metres / 1000f);
        }

        internal static string Ago(double seconds)
        {
            // For example, 5400 s is 90 min and gives "1 h 30 min ago". Under 48 hours the hours
            // and minutes are shown. After that whole days are used, so 200000 s is 3333 min and
            // gives "2 days ago".
            if (seconds < 60) return "moments ago";
            int min = Mathf.RoundToInt((float)(seconds / 60));
            if (min < 60) return min + " min ago";
            if (min < 60 * 48)
                return min % 60 == 0 ? (min / 60) + " h ago" : (min / 60) + " h " + (min % 60) + " min ago";
            return (min / (60 * 24)) + " days ago";
        }

        private static readonly string[] Points =
            { "north", "north-east", "east", "south-east", "south", "south-west", "west", "north-west" };

        private static float Bearing(Vector3 delta)
        {
            // Atan2(x, z) measures clockwise from +z, treated as north, toward +x, treated as
            // east. Repeat maps the result into 0 to 360 degrees.
            return Mathf.Repeat(Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg, 360f);
        }

        private static string Compass(float bearing)
        {
            // For example, 350 / 45 = 7.78 rounds to 8, and 8 % 8 = 0 gives "north", so bearings
            // near 360 wrap correctly.
            return Points[Mathf.RoundToInt(bearing / 45f) % 8]; // 45 = 360 / 8
        }

        // Which way round from the direction you're facing: ahead, behind, left, right.
        private static string Side(Vector3 delta)
        {
            // The camera's flattened facing is used, not the player's, so the answer follows where
            // you are looking.
            Camera cam = Utils.GetMainCamera();
            if (cam == null) return null;
            Vector3 forward = cam.transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.01f) return null; // Looking straight up or down.

            // The signed angle around the up axis is positive when the grave lies clockwise from
            // the facing, which is read as the right side.
            float angle = Vector3.SignedAngle(forward, delta, Vector3.up);
            float ahead = Mathf.Abs(angle);
            if (ahead < 25f) return "straight ahead";
            if (ahead > 150f) return "behind you";
            // Between 25 and 70 degrees counts as diagonal, so an angle of -40 gives "ahead to
            // your left". From 70 to 150 degrees it is plain left or right.
            if (ahead < 70f) return angle > 0f ? "ahead to your right" : "ahead to your left";
            return angle > 0f ? "to your right" : "to your left";
        }
    }
}
