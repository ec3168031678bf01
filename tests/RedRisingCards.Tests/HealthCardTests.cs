/*
 * Checks the health and fury cards through Game.Duel: the owner takes direct hits through
 * match.Hurt and World.Advance steps time. Health, gun attack speed, movement speed and the foe's
 * lost health are then read back. The last two tests spend a card's power with a shot and show
 * that match.Battle or match.Point restores it.
 */
using RedRisingCards.Effects;
using RedRisingCards.Host;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    // Health, fury and reset jobs (shared/jobs.md J27, J28, J31, J35, J42, J45, J48, J49).
    public class HealthCardTests
    {
        [Fact]
        public void AureateArmorSavesOncePerPointAndBattleStartRearmsIt()
        {
            // Max health is 130, so the first 100 leaves 30. The next, lethal 100 is saved at 53,
            // hits over the following 1.4 s change nothing, and one at 1.6 s kills.
            var (match, me, _) = Game.Duel(8f, "Aureate Armor");
            Assert.Equal(130f, me.data.maxHealth, 2);
            match.Hurt(me, 100f);
            match.Hurt(me, 100f);
            Assert.Equal(53f, me.data.health, 2);
            match.Hurt(me, 100f);
            World.Advance(1.4f);
            match.Hurt(me, 100f);
            Assert.Equal(53f, me.data.health, 2);
            World.Advance(0.2f);
            match.Hurt(me, 100f);
            Assert.True(me.data.dead);

            me.data.healthHandler.Revive();
            // After a revive, starting a battle re-arms the save, so a 200 hit again stops at 53.
            match.Battle();
            match.Hurt(me, 200f);
            Assert.False(me.data.dead);
            Assert.Equal(53f, me.data.health, 2);
        }

        [Fact]
        public void ImperatorPlateSaveReleasesANovaAndRearmsAfterSixSeconds()
        {
            var (match, me, foe) = Game.Duel(-1f, "Aureate Armor", "Imperator Plate");
            // With both cards max health is 156, and the save's nova hurts the foe 3 units away by
            // 30 to 50 and knocks it up or sets it moving.
            Assert.Equal(156f, me.data.maxHealth, 2);
            match.Hurt(me, 200f);
            Assert.False(me.data.dead);
            World.Advance(0.1f);
            Assert.InRange(Game.Lost(foe), 30f, 50f);
            Assert.True(foe.transform.position.y > -0.8f || foe.data.playerVel.Velocity.sqrMagnitude > 1f);
            World.Advance(6f);
            match.Hurt(me, 200f);
            Assert.False(me.data.dead);
        }

        [Fact]
        public void ObsidianFrameRegeneratesWhileHurt()
        {
            var (match, me, _) = Game.Duel(8f, "Obsidian Frame");
            match.Hurt(me, 100f);
            World.Advance(1f);
            // The hit leaves 60 of 160; about 10 returns in the first second and all of it by 11
            // s.
            Assert.Equal(70f, me.data.health, 0);
            World.Advance(10f);
            Assert.Equal(160f, me.data.health, 2);
        }

        [Fact]
        public void BloodFuryQuickensTheBlockerForThreeSecondsWithACooldown()
        {
            var (match, me, _) = Game.Duel(8f, "Blood Fury");
            match.Block(me);
            // The base 0.3 is divided by 1.4, and movement rises to 1.3.
            Assert.Equal(0.3f / 1.4f, me.data.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(1.3f, me.data.stats.movementSpeed, 3);
            World.Advance(3.1f);
            Assert.Equal(0.3f, me.data.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(1f, me.data.stats.movementSpeed, 3);
            // Setting the block counter to 100 makes the block itself ready, so speed staying at 1
            // shows that the fury keeps its own cooldown.
            me.data.block.counter = 100f;
            match.Block(me);
            Assert.Equal(1f, me.data.stats.movementSpeed, 3);
        }

        [Fact]
        public void PulseArmorDischargesAfterFortyPercentLostAndOverloadsShots()
        {
            var (match, me, foe) = Game.Duel(-1f, "PulseArmor Overload");
            // 40 is forty percent of the owner's 100, enough to set off the discharge that hurts
            // the foe 3 units away.
            match.Hurt(me, 40f);
            World.Advance(0.1f);
            Assert.InRange(Game.Lost(foe), 21f, 35f);
            // The foe is moved to x 3 and brought to rest, so only the overloaded shot counts
            // toward the 82.5.
            Game.Place(foe, 3f);
            float before = Game.Lost(foe);
            match.Fire(me);
            World.Advance(0.3f);
            Assert.Equal(82.5f, Game.Lost(foe) - before, 2);
        }

        [Fact]
        public void AscomanniBerserkRagesAfterAHeavyHit()
        {
            var (match, me, _) = Game.Duel(8f, "Ascomanni Berserk");
            var ammo = me.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
            ammo.currentAmmo = 1;
            // A 55 hit counts as heavy: attack speed drops from 0.3 to 0.1875, which is 0.3
            // divided by 1.6, and the one remaining round is refilled.
            match.Hurt(me, 55f);
            World.Advance(0.05f);
            Assert.Equal(0.1875f, me.data.weaponHandler.gun.attackSpeed, 4);
            Assert.Equal(ammo.maxAmmo, ammo.currentAmmo);
            World.Advance(3.1f);
            Assert.Equal(0.3f, me.data.weaponHandler.gun.attackSpeed, 4);
        }

        [Fact]
        public void BattleStartRearmsPeerlessAndClearsMoltenPools()
        {
            var (match, me, foe) = Game.Duel(3f, "Peerless Scarred", "Gravity Boots", "Iron Rain", "Planetfall");
            match.Fire(me);
            World.Advance(0.3f);
            Assert.False(me.GetComponent<PeerlessScarredEffect>().Armed);
            Game.Slam(match, me);
            World.Advance(0.3f);
            Assert.NotEmpty(Object.FindObjectsOfType<MoltenPool>());
            match.Battle();
            World.Frame();
            Assert.True(me.GetComponent<PeerlessScarredEffect>().Armed);
            Assert.Empty(Object.FindObjectsOfType<MoltenPool>());
        }

        [Fact]
        public void PointEndResetsTheLaterBooksCards()
        {
            var (match, me, foe) = Game.Duel(3f, "Lightbringer");
            match.Fire(me);
            World.Advance(0.3f);
            Assert.False(me.GetComponent<LightbringerEffect>().Ready);
            match.Point();
            Assert.True(me.GetComponent<LightbringerEffect>().Ready);
        }
    }
}
