/*
 * Checks what the plugin does when the host starts. The start log must hold both patch summary
 * lines, and exactly 38 of the plugin's own cards must be registered, with distinct names and all
 * Common. The config file must also be written under BepInEx/config. A second test runs the host
 * three times in a fresh temporary root. A first run resets the config, an edit at the current
 * config version survives a rerun, and lowering the stored version brings the reset and the
 * default back.
 */
using System;
using System.IO;
using System.Linq;
using RedRisingCards.Cards;
using Xunit;

namespace RedRisingCards.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartsWithEveryPatchAndThirtyEightCards()
        {
            Game.Arena();
            Assert.Contains("Razor patches: PlayerVelocity.FixedUpdate (Twin Razors lunge) OK, ProjectileHit.Hit (blade guard on hits) OK, RayCastTrail.Update (blade guard in reach, javelin cuts) OK", Game.StartLog);
            Assert.Contains("[RR BOOKS] 7 later-books cards registered. Patches: Gun.ApplyProjectileStats (overload/lance/dread shots) OK, ProjectileHit.RPCA_DoHit (pods/bursts/dread) OK, PlayerVelocity.FixedUpdate (Gravboot Dive) OK, Gravity.FixedUpdate (Gravboot Dive) OK, RazorEffect.OwnerSwing (Razor Lash) OK", Game.StartLog);
            // Only cards carrying an UnboundLib CustomCard component are counted, so the base
            // game's cards stay out.
            var ours = CardChoice.instance.cards.Where(c => c.GetComponent<UnboundLib.Cards.CustomCard>() != null).ToList();
            Assert.Equal(38, ours.Count);
            Assert.Equal(38, ours.Select(c => c.cardName).Distinct().Count());
            Assert.All(ours, c => Assert.Equal(CardInfo.Rarity.Common, c.rarity));
            Assert.Contains(ours, c => c.cardName == "Twin Razors");
            // The registered Gravity Boots entry must be the same object GravityBootsCard.Card
            // holds.
            Assert.Same(GravityBootsCard.Card, ours.First(c => c.cardName == "Gravity Boots"));
            Assert.True(File.Exists(Path.Combine(Game.Root, "BepInEx", "config", Plugin.ModId + ".cfg")));
        }

        [Fact]
        public void ConfigResetsOnAnOldVersionAndKeepsEditsAtTheCurrentOne()
        {
            // A new directory per run, named with 8 characters of a fresh GUID, keeps each host
            // run's config apart from other tests.
            string root = Path.Combine(Path.GetTempPath(), "rr-cfg-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string cfg = Path.Combine(root, "BepInEx", "config", Plugin.ModId + ".cfg");
            const string ResetLine = "Config reset to the 1.13.0 defaults (config version 10).";

            Assert.Contains(ResetLine, Game.RunHost(root, ""));
            Assert.Contains("ConfigVersion = 10", File.ReadAllText(cfg));

            // CutDamage is raised to 77 while ConfigVersion stays 10, so the next run must keep
            // the edit and not log a reset.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("CutDamage = 60", "CutDamage = 77"));
            Assert.DoesNotContain(ResetLine, Game.RunHost(root, ""));
            Assert.Contains("CutDamage = 77", File.ReadAllText(cfg));

            // Dropping the version to 9 marks the file as old. The rerun resets it, and CutDamage
            // returns to 60.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("ConfigVersion = 10", "ConfigVersion = 9"));
            Assert.Contains(ResetLine, Game.RunHost(root, ""));
            Assert.Contains("CutDamage = 60", File.ReadAllText(cfg));
        }
    }
}
