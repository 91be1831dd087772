/*
 * Acts as the BepInEx entry point for the raven mod. Awake binds every setting to the config file
 * under the Display, General and Raven sections, and keeps each in a static field that other
 * classes read directly, such as GraveText reading MaxGraves. It then applies all Harmony patches
 * in the assembly and adds the scanner and panel components to the plugin's game object. OnDestroy
 * undoes those patches and components in reverse.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace OdinsRavenReturns
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The same id names the plugin and the Harmony instance, so OnDestroy removes only this
        /// mod's patches.
        /// </summary>
        public const string Guid = "talvira.valheim.odinsravenreturns";
        public const string Name = "Odin's Raven Returns";
        public const string Version = "0.1.3";

        /// <summary>
        /// Static so classes without a plugin reference can log through it. It is set first thing
        /// in Awake.
        /// </summary>
        internal static ManualLogSource Log;

        // Defaults to H. G is the vanilla radial menu.
        internal static ConfigEntry<KeyboardShortcut> ShowKey;

        // v0.1.1: open the report when you get back from the dead. After a loss is exactly
        // when you want to be told where the grave is.
        internal static ConfigEntry<bool> ShowAfterRespawn;
        // v0.1.1: time on screen, and how long the fade between "visible" and "gone" takes either
        // way. 0 on either fade gives the old instant behaviour.
        internal static ConfigEntry<float> ShowSeconds;
        internal static ConfigEntry<float> FadeInSeconds;
        internal static ConfigEntry<float> FadeOutSeconds;
        // v0.1.1: where it sits. Fractions of the screen, not slider positions, so a window
        // resize can't walk it off one edge.
        internal static ConfigEntry<float> PositionX;
        internal static ConfigEntry<float> PositionY;

        /// <summary>
        /// These General settings shape the report text. MaxGraves caps the list, NotableItems caps
        /// the gear names, and ThreatRadius and IgnoredCreatures filter the nearby line.
        /// </summary>
        internal static ConfigEntry<int> MaxGraves;
        internal static ConfigEntry<bool> ShowContents;
        internal static ConfigEntry<int> NotableItems;
        internal static ConfigEntry<float> ThreatRadius;
        internal static ConfigEntry<string> IgnoredCreatures;
        internal static ConfigEntry<bool> ShowFlavor;

        // v0.1.3: the ravens. One perches on each grave, with an optional caw and glow.
        internal static ConfigEntry<bool> ShowRaven;
        internal static ConfigEntry<bool> Caw;
        internal static ConfigEntry<float> CawDistance;
        internal static ConfigEntry<float> CawInterval;
        internal static ConfigEntry<float> CawVolume;
        internal static ConfigEntry<bool> ShowGlow;

        /// <summary>
        /// These are kept only so OnDestroy can remove what Awake created.
        /// </summary>
        private Harmony _harmony;
        private GravePanel _panel;
        private GraveScanner _scanner;

        /// <summary>
        /// The config is bound before patching and before the components are added, so the static
        /// entries exist before anything that reads them runs.
        /// </summary>
        private void Awake()
        {
            Log = Logger;

            ShowKey = Config.Bind("Display", "ShowKey", new KeyboardShortcut(KeyCode.H),
                "Key that opens the raven's report. Press again to close it early, or while it's fading to bring it back. " +
                "(G is taken: vanilla uses it for the radial menu.)");
            ShowAfterRespawn = Config.Bind("Display", "ShowAfterRespawn", true,
                "Open the report automatically a couple of seconds after you respawn.");
            // AcceptableValueRange makes BepInEx clamp out-of-range values from the file, so
            // readers can rely on these bounds, for example MaxGraves never being below 1.
            ShowSeconds = Config.Bind("Display", "ShowSeconds", 20f,
                new ConfigDescription("How long the report stays fully visible before it starts to fade.",
                    new AcceptableValueRange<float>(2f, 120f)));

            FadeInSeconds = Config.Bind("Display", "FadeInSeconds", 0.3f,
                new ConfigDescription("How long the report takes to fade in. Also used when closing it with ShowKey. 0 = instant.",
                    new AcceptableValueRange<float>(0f, 2f)));
            FadeOutSeconds = Config.Bind("Display", "FadeOutSeconds", 5f,
                new ConfigDescription("How long the report takes to fade away once ShowSeconds is up. 0 = vanish at once.",
                    new AcceptableValueRange<float>(0f, 30f)));
            // With the defaults of 0.8 and 0.6, the report sits right of centre and a little above
            // the middle.
            PositionX = Config.Bind("Display", "PositionX", 0.8f,
                new ConfigDescription("Horizontal position of the report, 0 = left edge, 1 = right edge.",
                    new AcceptableValueRange<float>(0f, 1f)));
            PositionY = Config.Bind("Display", "PositionY", 0.6f,
                new ConfigDescription("Vertical position of the report, 0 = bottom, 1 = top.",
                    new AcceptableValueRange<float>(0f, 1f)));

            MaxGraves = Config.Bind("General", "MaxGraves", 3,
                new ConfigDescription("How many of your graves to list, newest first.",
                    new AcceptableValueRange<int>(1, 10)));
            ShowContents = Config.Bind("General", "ShowContents", true,
                "Show what's in each grave: item count, weight, coins and notable gear.");
            NotableItems = Config.Bind("General", "NotableItems", 4,
                new ConfigDescription("How many pieces of notable gear (weapons, armour, tools) to name per grave. 0 = none.",
                    new AcceptableValueRange<int>(0, 10)));
            ThreatRadius = Config.Bind("General", "ThreatRadius", 25f,
                new ConfigDescription("How close (in metres) to a grave a hostile creature must be for the raven to warn you about it.",
                    new AcceptableValueRange<float>(5f, 100f)));
            IgnoredCreatures = Config.Bind("General", "IgnoredCreatures", "",
                "Creatures the raven never warns about, separated by commas. Use the prefab name or the name shown in game.");
            ShowFlavor = Config.Bind("General", "ShowFlavor", true,
                "Show Odin's remark at the top of the report.");

            ShowRaven = Config.Bind("Raven", "ShowRaven", true,
                "Perch one of Odin's ravens on each of your graves. Only you can see it.");
            Caw = Config.Bind("Raven", "Caw", true,
                "The raven caws every so often while you're within CawDistance of your grave, louder the closer you get.");
            // The upper bound of 150 matches the load distance given in the description.
            CawDistance = Config.Bind("Raven", "CawDistance", 120f,
                new ConfigDescription("How far away (in metres) you can hear the raven. Graves only load within about 150 m of you, so higher values make no difference.",
                    new AcceptableValueRange<float>(10f, 150f)));
            CawInterval = Config.Bind("Raven", "CawInterval", 15f,
                new ConfigDescription("Roughly how many seconds between caws. Each wait varies a little, like a real bird.",
                    new AcceptableValueRange<float>(5f, 120f)));
            CawVolume = Config.Bind("Raven", "CawVolume", 1f,
                new ConfigDescription("How loud the caw is beside the grave, 1 = the game's own volume. At the edge of CawDistance it's 40% of this.",
                    new AcceptableValueRange<float>(0f, 1f)));
            ShowGlow = Config.Bind("Raven", "ShowGlow", true,
                "A soft blue light at each of your graves, so you can spot it at night.");

            // PatchAll applies every Harmony patch class in this assembly under this plugin's id.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            // Both components live on the plugin's own game object, so they share its lifetime.
            _scanner = gameObject.AddComponent<GraveScanner>();
            _panel = gameObject.AddComponent<GravePanel>();

            Logger.LogInfo(Name + " " + Version + " loaded. A raven is waiting for bad news.");
        }

        private void OnDestroy()
        {
            // The null checks cover a destroy that happens before Awake has finished creating
            // these.
            _harmony?.UnpatchAll(Guid);
            if (_panel != null) Destroy(_panel);
            if (_scanner != null) Destroy(_scanner);
        }
    }
}
