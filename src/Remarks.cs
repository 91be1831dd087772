/*
 * Picks one line of raven banter from fixed pools, using the first grave in the list, the threat
 * around it, the player's position and load, and an integer seed. Pick walks a priority order: no
 * graves, then hostiles at the grave, then a player within 6 m of it. Only after those does it
 * gather General plus every pool whose condition fits, and pick among them. Choose then indexes
 * the chosen pool with a slice of the same seed and fills in the killer and grave-count
 * placeholders. With the same inputs and seed, the result is the same.
 */
using System;
using System.Collections.Generic;

namespace OdinsRavenReturns;

// What the raven says, and when.
internal static class Remarks
{
	internal static string Pick(List<GraveInfo> graves, ThreatReport threat, Player player, int seed)
	{
		// Clearing the sign bit keeps every later `%` result non-negative, so the pool indexes
		// stay in range. For example, -5 becomes 2147483643.
		seed &= int.MaxValue;
		if (graves.Count == 0)
		{
			// A null killer and a count of 0 are passed here, so a placeholder in this pool would
			// read "something" or "No".
			return Choose(None, seed, null, 0);
		}

		// Only the first grave drives the remark; the others count only through graves.Count.
		GraveInfo first = graves[0];
		string killer = Killer(first.Record);
		// A counted threat outranks everything else, even a player who is standing at the grave.
		// Known alone is not enough: Total must also be above zero.
		if (threat != null && threat.Known && threat.Total > 0)
		{
			return Choose(threat.Boss ? BossDanger : Danger, seed, killer, graves.Count);
		}

		// The distance is measured horizontally only, so a player on a ledge right above the grave
		// still counts as arrived.
		if (player != null && Utils.DistanceXZ(player.transform.position, first.Position) < 6f)
		{
			return Choose(Arrived, seed, killer, graves.Count);
		}

		// General stays at index 0. The selection below relies on that to tell the fallback apart
		// from the specific pools added after it.
		List<string[]> pools = new List<string[]> { General };
		if (threat != null && threat.Known)
		{
			// Reached only when the threat is known but Total is not above zero, so it is taken as
			// a clear grave.
			pools.Add(Clear);
		}

		if (first.Record != null)
		{
			GraveRecord record = first.Record;
			// A kill whose prefab is "Player" falls through to the hit-type lookup. This is where
			// the "PlayerHit" and "Self" lines can come from.
			if (!string.IsNullOrEmpty(record.KillerPrefab) && record.KillerPrefab != "Player")
			{
				// The creature's own line goes in as a one-line pool, so it competes with the
				// other pools rather than being certain.
				if (ByKiller.TryGetValue(BaseName(record.KillerPrefab), out string line))
				{
					pools.Add(new[] { line });
				}

				// Bosses get BossKiller and everything else gets Enemy. Both rely on {killer},
				// which Killer fills in with or without "the".
				pools.Add(record.KillerIsBoss ? BossKiller : Enemy);
			}
			else if (ByHitType.TryGetValue(record.HitType ?? "", out string[] lines))
			{
				// A missing HitType is looked up as "", which is not a key, so nothing is added.
				pools.Add(lines);
			}
		}

		if (graves.Count > 1)
		{
			pools.Add(Several);
		}

		if (first.InWater)
		{
			pools.Add(Floating);
		}

		// Only a live grave whose contents are known is checked. The test adds the player's
		// current load to the grave's weight and compares the sum with the carry limit.
		if (player != null && first.Live && first.Contents != null && player.GetInventory().GetTotalWeight() + first.Contents.Weight > player.GetMaxCarryWeight())
		{
			pools.Add(Heavy);
		}

		if (ZNet.instance != null && first.Ticks > 0L)
		{
			// Ticks is divided by 1e7, treating it as 100-nanosecond units, and the subtraction
			// treats it as the same clock as the game's seconds. Under 120 s counts as fresh and
			// over 7200 s as old; anything between adds neither.
			double age = ZNet.instance.GetTimeSeconds() - first.Ticks / 1e7;
			if (age < 120d)
			{
				pools.Add(Fresh);
			}
			else if (age > 7200d)
			{
				pools.Add(Old);
			}
		}

		// Three times in four something specific, when there is something.
		string[] pool = pools.Count > 1 && seed % 4 != 0 ? pools[1 + seed / 4 % (pools.Count - 1)] : pools[seed / 4 % pools.Count];
		// For example, take seed 13 with pools General, Enemy and Several. 13 % 4 is 1, so a
		// specific pool is chosen: 1 + (3 % 2) gives Several. Choose then gets 13 / 16 = 0, so the
		// first line of Several is used.
		return Choose(pool, seed / 16, killer, graves.Count);
	}

	private static string Choose(string[] pool, int seed, string killer, int count)
	{
		// The seed must be non-negative and the pool non-empty, or this index fails.
		string line = pool[seed % pool.Length];
		// The placeholders are replaced before capitalising. That way "{killer} sends its
		// regards." with the killer "the Troll" becomes "The Troll sends its regards."
		line = line.Replace("{killer}", killer ?? "something").Replace("{n}", Number(count));
		return char.ToUpperInvariant(line[0]) + line.Substring(1);
	}

	private static string Killer(GraveRecord record)
	{
		if (record == null || string.IsNullOrEmpty(record.Killer))
		{
			return null;
		}

		// Ordinary creatures get "the" in front, while bosses and players keep their bare names,
		// as in "the Troll" and "Moder".
		if (!record.KillerIsBoss && record.KillerPrefab != "Player")
		{
			return "the " + record.Killer;
		}

		return record.Killer;
	}

	// A prefab's family name, "Greydwarf_Elite" read as "Greydwarf".
	private static string BaseName(string prefab)
	{
		// An exact key is kept whole first. The lookup ignores case, so "greydwarf" also matches
		// here.
		if (ByKiller.ContainsKey(prefab))
		{
			return prefab;
		}

		int underscore = prefab.IndexOf('_');
		// A name with no underscore, or one that starts with it such as "_Troll", is returned
		// unchanged.
		if (underscore <= 0)
		{
			return prefab;
		}

		return prefab.Substring(0, underscore);
	}

	private static string Number(int n)
	{
		// Only 0 to 10 have words, for example 3 gives "Three". 11 and up, or a negative number,
		// come out as digits.
		if (n < 0 || n >= Words.Length)
		{
			return n.ToString();
		}

		return Words[n];
	}

	private static readonly string[] General =
	{
		"Your belongings are where you left them. So, presumably, is whatever killed you.",
		"The raven is guarding your things. It is not guarding your dignity.",
		"Odin has seen worse deaths. Not many, but some.",
		"Valhalla isn't taking you yet. Something about paperwork.",
		"Death is a setback, not a career.",
		"Odin sent his best raven. The other one was busy.",
		"Somewhere a skald is already writing this one down. It isn't flattering.",
		"The corpse run. Oldest tradition in Valheim.",
		"You came back. Your trousers didn't.",
		"Odin would like to remind you that armour works better when worn.",
		"Naked, cold and embarrassed. A classic.",
		"Hugin keeps the watch. Munin keeps count. It's a big number.",
		"Your grave isn't going anywhere. Neither is your reputation.",
		"Fetch your gear. Odin will pretend he didn't see.",
		"Everything you owned, in one tidy pile. Efficient, in a way.",
		"The raven asks that you hurry. It has other graves to sit on.",
		"Run, don't walk. Actually, walk. Running is how this started.",
		"Go and get your things. Try to stay alive while you do it.",
		"Odin isn't angry. Odin is disappointed.",
		"The raven has been told not to peck at anything valuable. It's trying.",
		"Dying is easy. Getting your stuff back is the real test.",
		"A warrior's death. Well, a death.",
		"Eat first. Then go. Odin insists.",
		"The gods were watching. Some of them laughed.",
		"Odin keeps a list of how his warriors die. You're on it. Again."
	};

	private static readonly string[] Danger =
	{
		"Your belongings are where you left them. So, presumably, is whatever killed you.",
		"Company at the grave. Bring friends, or at least a better plan.",
		"Something's still at the grave. It may be guarding it. It may be waiting for seconds.",
		"The raven reports visitors. They don't look like mourners.",
		"Don't charge in naked. That's how you get two graves.",
		"There's a crowd at your grave. Very touching. Very dangerous.",
		"They're still there. They have nothing better to do. You do: survive.",
		"Odin suggests the long way round, a short fight, or a great many arrows.",
		"Hostiles at the grave. The raven is keeping its distance. So should you, for now.",
		"Lure them away, then dash in. Odin has seen it work. Once."
	};

	private static readonly string[] BossDanger =
	{
		"The thing that killed you is sitting next to your stuff. Plan accordingly.",
		"A boss is minding your grave. It doesn't take tips.",
		"Odin admires your ambition. Not your timing."
	};

	private static readonly string[] Clear =
	{
		"All quiet at the grave. Now's your chance.",
		"Nothing hostile near the grave. The raven has the place to itself.",
		"The coast is clear. Odin suggests you go before it isn't.",
		"Whatever got you has wandered off. Probably bragging.",
		"No one's at the grave but the raven. Go."
	};

	private static readonly string[] Arrived =
	{
		"You're standing on it. Press E, not your luck.",
		"This is the one. The raven would point, but it has wings.",
		"Here lies you. Briefly.",
		"Grab it all and go. Mourning is for later.",
		"Found it. Odin knew you would. Eventually."
	};

	private static readonly string[] Several =
	{
		"{n} graves. Odin is starting to think you're doing this on purpose.",
		"Another grave? The raven is going to want a raise.",
		"{n} graves. You're not dying, you're planting.",
		"Start with the newest. That's where the good stuff is.",
		"At this rate Odin will need more ravens.",
		"{n} graves and counting. Munin has started a tally on the wall."
	};

	private static readonly string[] Floating =
	{
		"Your grave is floating. Bring a boat, or a very good swimmer.",
		"Your belongings are bobbing about. Odin finds this funny."
	};

	private static readonly string[] Heavy =
	{
		"You won't carry all of that. Bring a mead of strength, or a cart.",
		"More than you can carry. Two trips, or Megingjord.",
		"Odin admires a full pack. Your legs won't."
	};

	private static readonly string[] Fresh =
	{
		"Still warm. Odin is sorry for your loss. Your loss of everything.",
		"That was quick. The raven barely had time to land."
	};

	private static readonly string[] Old =
	{
		"This one's been waiting a while. The raven has started calling it home.",
		"An old grave. The raven has named every stone in it."
	};

	private static readonly string[] None =
	{
		"No graves. Odin is almost proud.",
		"The raven has nothing to guard. It's sulking.",
		"Nothing to report. Keep it that way.",
		"Not a single grave. Are you even trying?"
	};

	/// <summary>
	/// This dictionary uses the default comparer, so hit-type names must match in case, unlike
	/// ByKiller below.
	/// </summary>
	private static readonly Dictionary<string, string[]> ByHitType = new Dictionary<string, string[]>
	{
		["Fall"] = new[] { "The ground was closer than it looked.", "Gravity: still undefeated.", "Next time, try going down the slow way.", "You fell. The mountain didn't." },
		["Drowning"] = new[] { "Vikings sail on the water. Not under it.", "Swimming lessons. Odin is serious.", "The sea gives back your tombstone. Not your pride." },
		["Water"] = new[] { "Vikings sail on the water. Not under it.", "The water took you. It's not giving back your boots." },
		["Burning"] = new[] { "You were warm, briefly.", "Fire is a tool. You were the kindling.", "Stop, drop and roll. Odin should have mentioned it." },
		["CinderFire"] = new[] { "You were warm, briefly.", "Cinders fall up there. Now you know." },
		["AshlandsLava"] = new[] { "Lava is not a hot bath. Odin shouldn't have to say this.", "The floor was lava. Literally." },
		["AshlandsOcean"] = new[] { "The Ashlands sea boils. Now you know.", "Poached viking. Not on Odin's menu." },
		["Freezing"] = new[] { "Wear the wolf. Don't just look at it.", "Cold took you. Next time: a cape, a fire, and mead.", "Frozen solid. Odin could have used you as a table." },
		["Poisoned"] = new[] { "Poison: the slow way to lose an argument.", "Bring an antidote. Or a smaller appetite for swamps." },
		["Tree"] = new[] { "A tree fell in the forest. You were there.", "Timber is a warning, not a greeting.", "The tree is fine, thank you for asking." },
		["Self"] = new[] { "Killed by your own hand. Odin has questions.", "You beat yourself. Odin isn't sure who to congratulate." },
		["Structural"] = new[] { "Your own roof fell on you. Build better, or live outside.", "Support beams. Look them up." },
		["Smoke"] = new[] { "Open a window. You can build those.", "A chimney would have helped." },
		["EdgeOfWorld"] = new[] { "You found the edge of the world. It found you back.", "There's nothing past there. You checked." },
		["Cart"] = new[] { "Run over by a cart. The cart has no regrets." },
		["Boat"] = new[] { "Hit by a boat. Odin has no idea how. He's impressed." },
		["Stalagtite"] = new[] { "Look up in caves. That's where the pointy bits live." },
		["Turret"] = new[] { "Killed by a turret. At least it was a professional." },
		["Catapult"] = new[] { "Killed by a catapult. Odin calls that being on the wrong end of engineering." },
		["Incinerator"] = new[] { "The obliterator was for junk. Odin will say no more." },
		["DrawBridge"] = new[] { "It goes up, it comes down. You were underneath." },
		["Impact"] = new[] { "Something hit you very hard. Physics wins again." },
		["Undefined"] = new[] { "Died of mysterious causes. The raven saw nothing. Suspicious." },
		["PlayerHit"] = new[] { "Killed by another viking. Odin won't get involved in family matters." }
	};

	/// <summary>
	/// These lines start with or contain {killer}. When the record has no killer name, Choose turns
	/// that into "something".
	/// </summary>
	private static readonly string[] Enemy =
	{
		"Killed by {killer}. It will remember you fondly.",
		"{killer} won this round. Rounds aren't matches.",
		"Odin has added a line to {killer}'s file.",
		"{killer} sends its regards."
	};

	private static readonly string[] BossKiller =
	{
		"{killer} won. Bosses do that. Come back with better food.",
		"{killer} one, you nil. Odin's betting on the rematch."
	};

	/// <summary>
	/// The keys are family names; BaseName cuts a variant such as "Troll_Summoned" down to "Troll"
	/// before the lookup. Matching ignores case.
	/// </summary>
	private static readonly Dictionary<string, string> ByKiller = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		["Neck"] = "Killed by a Neck. Odin is laughing. Quietly.",
		["Boar"] = "Boar one, viking nil. Bacon gets the last word.",
		["Greyling"] = "Killed by a Greyling. The raven is pretending it didn't see.",
		["Greydwarf"] = "Killed by a Greydwarf. Odin is choosing not to comment.",
		["Troll"] = "Trolls swing logs. You were standing where the log went.",
		["Skeleton"] = "The skeleton won. It wasn't even using its muscles.",
		["Ghost"] = "Killed by a ghost. Now you know how it feels.",
		["Draugr"] = "The draugr have one more friend now. Don't join them properly.",
		["Leech"] = "Leeches. Drink less of the swamp.",
		["Blob"] = "Killed by a blob. Odin told you not to lick it.",
		["Abomination"] = "That wasn't a tree. Odin did try to tell you.",
		["Wraith"] = "Wraiths come out at night. So, it turns out, did you.",
		["Wolf"] = "Not a good boy after all.",
		["Fenring"] = "Fenring: fast, at night, and not sorry.",
		["Ulv"] = "Ulvs hunt in packs. You hunted alone.",
		["Hatchling"] = "Killed by a drake. It's already telling the others.",
		["StoneGolem"] = "Punched by a mountain. It happens.",
		["Goblin"] = "The Fulings are celebrating. Loudly.",
		["GoblinBrute"] = "The big one. There's always a big one.",
		["Deathsquito"] = "A deathsquito. Even Odin flinches.",
		["Lox"] = "Gentle giant, they said.",
		["Serpent"] = "The serpent. The boat was smaller than it looked.",
		["Seeker"] = "Too many legs won.",
		["SeekerBrute"] = "The big seeker. It skipped no meals, and neither did it skip you.",
		["Tick"] = "Killed by a tick. A tick.",
		["Gjall"] = "Gjall. It floats, it spits, it wins.",
		["Dverger"] = "You annoyed the dvergr. They're very good at being annoyed.",
		["Charred"] = "The Charred. Burnt, bony, and better at this than you.",
		["Morgen"] = "A Morgen. Odin tries not to think about those.",
		["Asksvin"] = "Asksvin. Fast, toothy, and unbothered by your shield.",
		["FallenValkyrie"] = "A fallen valkyrie. Odin knew her. She was always like that.",
		["Volture"] = "A volture. It's eyeing your grave too."
	};

	/// <summary>
	/// The index equals the number, so 0 reads "No", as in "No graves".
	/// </summary>
	private static readonly string[] Words = { "No", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten" };

	private enum Situation
	{
		None,
		Danger,
		BossDanger,
		Arrived
	}
}
