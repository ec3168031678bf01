/*
 * Gives integer codes for map piece kinds and layers, and a static loader for map tables. Init
 * must run first: it stores the log and mod name and binds the Maps/Enabled setting. Start then
 * scans this assembly for classes marked with MapKitDataAttribute. It calls each class's static
 * Build method and keeps the MapKitMap results in a private list. A class that fails to load is
 * logged and skipped, so one bad table does not stop the others.
 */
using RedRisingCards.Util;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace RedRisingCards.Maps
{
    internal static class MapKitKind { internal const int Ground = 0; internal const int GroundCircle = 1; internal const int Box = 2; internal const int BoxDestructible = 3; internal const int Saw = 4; internal const int SawDynamic = 5; internal const int Ball = 6; }
    /// <summary>
    /// Two groups of codes share this class, layer positions from Base to Front and motions from
    /// None to Pulse. The same numbers appear in both groups, for example Base and None are both 0.
    /// </summary>
    internal static class MapKitLayerKind { internal const int Base = 0; internal const int Back = 1; internal const int Paint = 3; internal const int Skin = 4; internal const int Front = 5; internal const int None = 0; internal const int Spin = 1; internal const int Bob = 2; internal const int Sway = 3; internal const int Flicker = 4; internal const int Drift = 5; internal const int Pulse = 6; }
}

namespace RedRisingCards.Maps
{
    /// <summary>
    /// The mod's map kit: its settings, and the map tables ([MapKitData] classes) read at start.
    /// </summary>
    internal static class MapKit
    {
        internal static BepInEx.Configuration.ConfigEntry<bool> MapsEnabled;
        internal static BepInEx.Logging.ManualLogSource Log;
        internal static string ModName;
        /// <summary>
        /// This list is filled only by Start and is never exposed. Its count and names only reach
        /// the log.
        /// </summary>
        private static readonly System.Collections.Generic.List<MapKitMap> Maps = new System.Collections.Generic.List<MapKitMap>();

        /// <summary>Binds the map entries; it runs after the config reset, so they keep their saved values.</summary>
        internal static void Init(BepInEx.BaseUnityPlugin plugin, BepInEx.Configuration.ConfigFile config, BepInEx.Logging.ManualLogSource log, string modName)
        {
            Log = log;
            ModName = modName;
            MapsEnabled = config.Bind("Maps", "Enabled", true,
                "Write the mod's maps (Sky Citadel) for Maps Extended and load their map data.");
        }

        /// <summary>Reads every [MapKitData] class's Build() table.</summary>
        internal static void Start()
        {
            // If Start runs before Init, or the setting is off, nothing is scanned and the list
            // keeps whatever it held before.
            if (MapsEnabled == null || !MapsEnabled.Value) return;
            // Clearing first means a second Start reloads the tables rather than adding
            // duplicates.
            Maps.Clear();
            foreach (System.Type type in typeof(MapKit).Assembly.GetTypes())
            {
                if (!System.Attribute.IsDefined(type, typeof(MapKitDataAttribute))) continue;
                try
                {
                    // Build is found whether public or private, but it must be static. It is
                    // invoked with no arguments, so a Build that takes parameters throws and ends
                    // up in the catch below.
                    System.Reflection.MethodInfo build = type.GetMethod("Build", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    // A missing Build, a null result, or a result of another type is skipped
                    // without a log entry.
                    if (build != null && build.Invoke(null, null) is MapKitMap map) Maps.Add(map);
                }
                catch (System.Exception e)
                {
                    // Errors thrown inside Build arrive wrapped by Invoke, so the inner exception
                    // is logged to show the table's own message.
                    Log?.LogWarning("[MAPS] Couldn't read " + type.Name + ": " + (e.InnerException ?? e).Message);
                }
            }
            Log?.LogInfo("[MAPS] " + Maps.Count + " map(s) loaded: " + string.Join(", ", Maps.ConvertAll(m => m.Name)));
        }
    }
}
