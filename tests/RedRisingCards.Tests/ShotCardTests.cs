/*
 * Checks the shooting and hit cards by firing at a foe in a duel and measuring its health loss.
 * The plain shot costs 55, and most expected values are that figure scaled by a card, such as 66
 * (1.2 times) for Obsidian Frame or 137.5 (2.5 times) for Peerless Scarred. Shot measures one fire
 * over a 0.3 s window. Game.Lost and later World.Advance calls catch effects that land after that
 * window, like bolts, pods, drains and cooldowns. Game.Place re-places the foe between shots.
 */
using System.Linq;
using RedRisingCards.Effects;
using RedRisingCards.Host;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    // Shooting and hit cards (shared/jobs.md J11, J17-J21, J23, J24, J26, J28, J30, J33, J37, J39-J41, J43, J44).
    public class ShotCardTests
    {
        /// <summary>
        /// Returns the foe's health drop over one fire held for hold seconds plus 0.3 s of
        /// simulation. Anything landing later than that window is not counted.
        /// </summary>
        private static float Shot(Match match, Player me, Player foe, float hold = 0f)
        {
            float before = foe.data.health;
            match.Fire(me, hold);
            World.Advance(0.3f);
            return before - foe.data.health;
        }

        [Fact]
        public void PulseFistHitsHardOnAFullChargeAndSoftOnATap()
        {
            var (match, me, foe) = Game.Duel(3f, "Pulse Fist");
            Assert.True(me.data.weaponHandler.gun.useCharge);
            // A 1.1 s hold is a full charge and gives 151.25, which is 2.75 times the plain 55.
            Assert.Equal(151.25f, Shot(match, me, foe, 1.1f), 2);
            Game.Place(foe, 3f);
            World.Advance(0.5f);
            // A tap holds fire for one frame, which charges the punch by one frame's worth.
            Assert.InRange(Shot(match, me, foe), 27.5f, 30f);
        }

        [Fact]
        public void ABlockedShotDealsNoDamageAndNoHitEffect()
        {
            var (match, me, foe) = Game.Duel(3f, "Storm Knight");
            match.Block(foe);
            // With the foe blocking, nothing lands in the window, and nothing lands in the 0.5 s
            // after it either.
            Assert.Equal(0f, Shot(match, me, foe), 2);
            World.Advance(0.5f);
            Assert.Equal(0f, Game.Lost(foe));
        }

        [Fact]
        public void ParasiteShotsHomeInOnAnEnemyOffTheLine()
        {
            var (match, me, foe) = Game.Duel(10f, "Parasite");
            match.Aim(me, 1f, 0.12f);
            // Aimed 0.12 up from level at a foe 10 away, the shot still lands. 52.25 is 0.95 times
            // the plain 55.
            Assert.Equal(52.25f, Shot(match, me, foe), 2);
        }

        [Fact]
        public void ObsidianFrameRaisesHealthAndDamage()
        {
            var (match, me, foe) = Game.Duel(3f, "Obsidian Frame");
            Assert.Equal(160f, me.data.maxHealth, 2);
            Assert.Equal(66f, Shot(match, me, foe), 2);
        }

        [Fact]
        public void PeerlessScarredEmpowersAHitThenRechargesForThreeSeconds()
        {
            var (match, me, foe) = Game.Duel(3f, "Peerless Scarred");
            Assert.Equal(137.5f, Shot(match, me, foe), 2);
            // A shot fired right after the empowered one deals only the plain 55, since the
            // recharge has not finished.
            Assert.Equal(55f, Shot(match, me, foe), 2);
            Game.Place(foe, 3f);
            World.Advance(2.5f);
            // About 3.1 s after the first shot (two 0.3 s windows plus 2.5 s), the empowered 137.5
            // is back.
            Assert.Equal(137.5f, Shot(match, me, foe), 2);
        }

        [Fact]
        public void StormKnightStrikesABoltAfterTheHit()
        {
            var (match, me, foe) = Game.Duel(3f, "Storm Knight");
            match.Fire(me);
            World.Advance(0.15f);
            Assert.Equal(55f, Game.Lost(foe), 2);
            World.Advance(0.4f);
            // The hit's 55 is counted by 0.15 s, and the bolt adds 35 more by 0.55 s.
            Assert.Equal(90f, Game.Lost(foe), 2);
        }

        [Fact]
        public void RageKnightHitsHarderTheMoreTheOwnerIsHurt()
        {
            var (match, me, foe) = Game.Duel(3f, "Rage Knight");
            Assert.Equal(1.1f, me.data.stats.movementSpeed, 3);
            Assert.Equal(55f, Shot(match, me, foe), 2);
            match.Hurt(me, 50f);
            // With 50 health lost the shot rises to 85.56. With 95 lost it reaches 110, twice the
            // plain 55.
            Assert.Equal(85.56f, Shot(match, me, foe), 1);
            Game.Place(foe, 3f);
            World.Advance(0.2f);
            match.Hurt(me, 45f);
            Assert.Equal(110f, Shot(match, me, foe), 2);
        }

        [Fact]
        public void OverchargeDetonatesAFullPunchOnAWallBesideAnEnemy()
        {
            var (match, me, foe) = Game.Duel(5.5f, "Pulse Fist", "Overcharge");
            match.AddGround(3f, 1f, 0.5f, 6f);
            // Overcharge sets the full charge at 0.7 s, so the 0.75 s hold below is a full punch.
            // The foe at x 5.5 stands beside the wall at x 3.
            Assert.Equal(0.7f, me.GetComponent<PulseFistEffect>().ChargeDuration(), 3);
            match.Fire(me, 0.75f);
            World.Advance(0.3f);
            Assert.Equal(45f, Game.Lost(foe), 2);
        }

        [Fact]
        public void HowlerAmbushEmpowersTheFirstShotOutOfTheCloak()
        {
            var (match, me, foe) = Game.Duel(3f, "Ghost Cloak", "Howler Ambush");
            match.Block(me);
            // The block raises Ghost Cloak, and the first shot out costs 121, 2.2 times the plain
            // 55. The foe is also silenced.
            Assert.Equal(121f, Shot(match, me, foe), 2);
            Assert.True(foe.data.isSilenced);
        }

        [Fact]
        public void ParasiteBroodDrainsTheVictimIntoTheShooter()
        {
            var (match, me, foe) = Game.Duel(3f, "Parasite", "Parasite Brood");
            match.Hurt(me, 50f);
            Assert.Equal(52.25f, Shot(match, me, foe), 2);
            World.Advance(3.2f);
            Assert.Equal(52.25f + 36f, Game.Lost(foe), 2);
            // The owner drops to 50 before firing. Over 3.2 s the foe loses another 36, and the
            // owner climbs by that same 36 to 86.
            Assert.Equal(86f, me.data.health, 2);
        }

        [Fact]
        public void TempestCallsDownLightningOnABlock()
        {
            var (match, me, foe) = Game.Duel(6f, "Storm Knight", "Tempest");
            // Tempest sets projectile speed to 1.2. The block alone then costs the foe 55.
            Assert.Equal(1.2f, me.data.weaponHandler.gun.projectileSpeed, 3);
            match.Block(me);
            World.Advance(0.3f);
            Assert.Equal(55f, Game.Lost(foe), 2);
        }

        [Fact]
        public void ThunderheadStrikesTheNearestEnemyEveryInterval()
        {
            var (match, me, foe) = Game.Duel(6f, "Storm Knight", "Tempest", "Thunderhead");
            World.Advance(1f);
            Assert.Equal(35f, Game.Lost(foe), 2);
            World.Advance(1.4f);
            // With no fire at all, the foe loses 35 by 1 s and 70 by 2.4 s: one strike each
            // interval.
            Assert.Equal(70f, Game.Lost(foe), 2);
        }

        [Fact]
        public void WrathboltScalesTheBoltWithRageAndHealsTheOwner()
        {
            var (match, me, foe) = Game.Duel(3f, "Storm Knight", "Rage Knight", "Wrathbolt");
            match.Hurt(me, 91f);
            match.Fire(me);
            World.Advance(0.15f);
            Assert.Equal(110f, Game.Lost(foe), 2);
            World.Advance(0.3f);
            Assert.Equal(110f + 78.75f, Game.Lost(foe), 2);
            // The owner starts at 9 health (100 - 91). The bolt of 78.75 heals it by a quarter of
            // that, 19.6875, to 28.6875.
            Assert.Equal(9f + 78.75f * 0.25f, me.data.health, 2);
        }

        [Fact]
        public void GildedSeekerShortensThePeerlessRecharge()
        {
            var (match, me, foe) = Game.Duel(3f, "Parasite", "Peerless Scarred", "Gilded Seeker");
            // 130.625 is the Peerless 137.5 times Parasite's 0.95.
            Assert.Equal(130.625f, Shot(match, me, foe), 2);
            Assert.True(foe.data.isSilenced);
            Game.Place(foe, 3f);
            World.Advance(1.6f);
            // The empowered shot returns after about 2.2 s (0.3 + 0.3 + 1.6), sooner than the
            // roughly 3.1 s Peerless Scarred needs alone.
            Assert.Equal(130.625f, Shot(match, me, foe), 2);
        }

        [Fact]
        public void CometGauntletHurlsTheFlyingPuncherThroughEnemies()
        {
            var (match, me, foe) = Game.Duel(4f, "Gravity Boots", "Pulse Fist", "Comet Gauntlet");
            match.Block(me);
            match.Fire(me, 0.7f);
            float from = me.transform.position.x;
            World.Advance(0.3f);
            Assert.InRange(me.transform.position.x - from, 6.5f, 9.5f);
            // The block with Gravity Boots followed by a 0.7 s hold flings the owner 6.5 to 9.5
            // units right. The foe takes the full punch of 151.25 plus 40.
            Assert.Equal(151.25f + 40f, Game.Lost(foe), 2);
        }

        [Fact]
        public void MercuryRainDropsAPodOnAHitThenCoolsDown()
        {
            var (match, me, foe) = Game.Duel(3f, "Mercury Rain");
            match.Fire(me);
            World.Advance(1f);
            float first = Game.Lost(foe);
            // The pod adds between 24 and 40 on top of the 55 hit, so the first total is checked
            // as a range.
            Assert.InRange(first, 55f + 24f, 55f + 40f);
            Game.Place(foe, 3f);
            World.Advance(0.5f);
            Assert.Equal(55f, Shot(match, me, foe), 2);
            World.Advance(0.7f);
            // The second hit adds only its 55 within 1.2 s, so no second pod has dropped during
            // the cooldown.
            Assert.Equal(first + 55f, Game.Lost(foe), 2);
        }

        [Fact]
        public void FearKnightSlowsTheVictimAndWeakensItsShots()
        {
            var (match, me, foe) = Game.Duel(3f, "Fear Knight");
            Assert.Equal(55f, Shot(match, me, foe), 2);
            Assert.Equal(0.8f, foe.data.stats.movementSpeed, 3);
            match.Aim(foe, -1f, 0f);
            match.Fire(foe);
            World.Advance(0.3f);
            // After being hit, the foe moves at 0.8 speed, and its own 55 shot costs the owner
            // only 38.5 (0.7 times).
            Assert.Equal(38.5f, 100f - me.data.health, 2);
        }

        [Fact]
        public void LightbringerTurnsTheFirstShotIntoALance()
        {
            var (match, me, foe) = Game.Duel(3f, "Lightbringer");
            match.Fire(me);
            World.Advance(0.3f);
            // The lance costs between 128 and 140, while a later shot is back to the plain 55.
            Assert.InRange(Game.Lost(foe), 110f + 18f, 110f + 30f);
            Game.Place(foe, 3f);
            World.Advance(0.5f);
            Assert.Equal(55f, Shot(match, me, foe), 2);
        }
    }
}
