/*
 * Runs the host in its own process three times on one fresh folder. The first run writes the Sky
 * Citadel map, the second leaves it untouched, and once maps are disabled in the config a third
 * run writes nothing.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RedRisingCards.Tests
{
    public class MapTests
    {
        [Fact]
        public void SkyCitadelIsWrittenOnceAndNotWhenMapsAreOff()
        {
            string root = Path.Combine(Path.GetTempPath(), "rr-map-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string file = Path.Combine(root, "BepInEx", "plugins", "dalvovik-RedRisingCards", "sky_citadel.map");
            Assert.Contains("Wrote map 'Sky Citadel' to " + file, Game.RunHost(root, ""));
            JObject map = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("dalvovik.rr.skycitadel.v2", (string)map["Id"]);
            Assert.Equal(2700f, (float)map["Settings"]["MapSize"]["x"]);
            JToken[] objects = map["MapObjects"].ToArray();
            Assert.Equal(51, objects.Length);
            Assert.Equal(40, objects.Count(o => ((string)o["$type"]).StartsWith("MapsExt.MapObjects.GroundData")));
            Assert.Equal(5, objects.Count(o => ((string)o["$type"]).StartsWith("MapsExt.MapObjects.BoxData")));
            // Only objects with an Id carry a team; there are six of them, alternating 0 and 1.
            int[] teams = objects.Where(o => o["Id"] != null).Select(o => (int)o["Id"]["TeamId"]).ToArray();
            Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, teams);
            DateTime written = File.GetLastWriteTimeUtc(file);

            Assert.DoesNotContain("Wrote map", Game.RunHost(root, ""));
            // An unchanged write time shows that the second run did not rewrite the file.
            Assert.Equal(written, File.GetLastWriteTimeUtc(file));

            string cfg = Path.Combine(root, "BepInEx", "config", Plugin.ModId + ".cfg");
            // The config written by the first run is edited as text, turning every Enabled = true
            // into false.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Enabled = true", "Enabled = false"));
            // The map is deleted first, so its absence shows that the third run wrote nothing.
            File.Delete(file);
            Assert.DoesNotContain("Wrote map", Game.RunHost(root, ""));
            Assert.False(File.Exists(file));
        }
    }
}
