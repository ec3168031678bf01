/*
 * Checks the block and movement cards through Game.Duel: each test blocks, jumps, moves or slams,
 * then steps World.Advance by set times. It reads positions, velocity, flight and speed state, and
 * the foe's lost health. Paired timings bracket each effect's end, and Physics2D.OverlapPoint on
 * mask 1 finds nothing where ground was carved away.
 */
using RedRisingCards.Effects;
using RedRisingCards.Host;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    // Block and movement cards (shared/jobs.md J10, J15, J16, J22, J25, J32, J36, J38, J46, J50).
    public class MovementCardTests
    {
        private static float Y(Player p) => p.transform.position.y;
        private static float X(Player p) => p.transform.position.x;

        [Fact]
        public void GravityBootsHoldThePlayerUpForThreeSecondsAfterABlock()
        {
            var (match, me, _) = Game.Duel(8f, "Gravity Boots");
            Assert.Equal(4.25f, me.data.block.Cooldown(), 3);
            Assert.Equal(0.4f, me.data.weaponHandler.gun.gravity, 3);
            match.Jump(me);
            World.Advance(0.3f);
            match.Block(me);
            // The height right after the air block is the mark: 2.8 s later the player is no
            // lower, and 1 s after that is falling.
            float top = Y(me);
            World.Advance(2.8f);
            Assert.True(Y(me) >= top, "no fall while flying");
            World.Advance(1f);
            Assert.True(me.data.playerVel.Velocity.y < 0f, "falls once the flight ends");
        }

        [Fact]
        public void ABlockDuringTheCooldownDoesNothing()
        {
            var (match, me, _) = Game.Duel(8f, "Gravity Boots");
            match.Block(me);
            World.Advance(3.5f);
            var boots = me.GetComponent<GravityBootsEffect>();
            match.Block(me);
            Assert.False(boots.Flying);
            // The refused block leaves the counter running past 3.5, so 1 s more clears the 4.25 s
            // cooldown and the next block flies.
            Assert.True(me.data.block.counter > 3.5f);
            World.Advance(1f);
            match.Block(me);
            Assert.True(boots.Flying);
        }

        [Fact]
        public void GhostCloakSpeedsTheBlockerUpForItsDuration()
        {
            var (match, me, _) = Game.Duel(8f, "Ghost Cloak");
            match.Block(me);
            Assert.Equal(1.2f, me.data.stats.movementSpeed, 3);
            // The speed still holds at 2.1 s and is gone by 2.3 s.
            World.Advance(2.1f);
            Assert.Equal(1.2f, me.data.stats.movementSpeed, 3);
            World.Advance(0.2f);
            Assert.Equal(1f, me.data.stats.movementSpeed, 3);
        }

        [Fact]
        public void HelldiverDrillsThroughAWallAndRamsWithoutBeingHurt()
        {
            var (match, me, foe) = Game.Duel(2.5f, "Helldiver");
            // The wall at x 0 stands between the owner at -4 and the foe at 2.5, and its bottom at
            // -2 reaches below the floor top at -1.5.
            GameObject wall = match.AddGround(0f, 1f, 1f, 6f);
            match.Block(me);
            // Damage taken during the dash is ignored, so health stays at 100.
            match.Hurt(me, 30f);
            World.Advance(0.2f);
            Assert.Equal(100f, me.data.health);
            Assert.InRange(X(me), 3.5f, 6f);
            Assert.True(foe.data.isSilenced);
            Assert.True(X(foe) > 3f);
            Assert.Equal(0f, Game.Lost(foe));
            // The drill leaves a lel-carve child on the wall and an empty point inside the wall
            // just above the floor.
            Assert.NotNull(wall.transform.Find("lel-carve"));
            Assert.Null(Physics2D.OverlapPoint(new Vector2(0f, -0.85f), 1));
        }

        [Fact]
        public void IronRainDivesAndItsLandingHurtsLaunchesAndCraters()
        {
            var (match, me, foe) = Game.Duel(-1f, "Gravity Boots", "Iron Rain");
            var ammo = me.data.weaponHandler.gun.GetComponentInChildren<GunAmmo>();
            ammo.currentAmmo = 0;
            Game.Slam(match, me);
            World.Advance(0.035f);
            // 35 ms into the dive the owner is falling at 60 units per second.
            Assert.Equal(-60f, me.data.playerVel.Velocity.y, 0);
            World.Advance(0.4f);
            Assert.Equal(50f, Game.Lost(foe), 2);
            Assert.True(foe.data.playerVel.Velocity.y > 5f || Y(foe) > 0f);
            Assert.Equal(ammo.maxAmmo, ammo.currentAmmo);
            // A crater opens below the landing spot, under the floor top at -1.5.
            Assert.Null(Physics2D.OverlapPoint(new Vector2(-4f, -1.7f), 1));
        }

        [Fact]
        public void ClawdrillLengthensTheDashAndRamsForDamage()
        {
            var (match, me, foe) = Game.Duel(3f, "Helldiver", "Clawdrill");
            Assert.Equal(4.25f, me.data.block.Cooldown(), 3);
            match.Block(me);
            World.Advance(0.25f);
            Assert.Equal(55f, Game.Lost(foe), 2);
            // The ram deals 55, and the dash ends between 6.5 and 9.5, past the 3.5 to 6 that
            // Helldiver reaches alone.
            Assert.InRange(X(me), 6.5f, 9.5f);
        }

        [Fact]
        public void PlanetfallHitsHarderAndLeavesAMoltenPool()
        {
            var (match, me, foe) = Game.Duel(1f, "Gravity Boots", "Iron Rain", "Planetfall");
            Game.Slam(match, me);
            World.Advance(0.035f);
            // Planetfall makes the dive 1.35 times faster, 81 against 60, hits for 80 and craters
            // deeper, down to -2.9.
            Assert.Equal(-81f, me.data.playerVel.Velocity.y, 0);
            World.Advance(0.3f);
            Assert.Equal(80f, Game.Lost(foe), 2);
            Assert.NotEmpty(Object.FindObjectsOfType<MoltenPool>());
            Assert.Null(Physics2D.OverlapPoint(new Vector2(-4f, -2.9f), 1));
        }

        [Fact]
        public void RipwingLengthensTheFlightAndRamsAtSpeed()
        {
            var (match, me, foe) = Game.Duel(2f, "Gravity Boots", "Helldiver", "Ripwing");
            me.data.block.cdAdd = 0f;
            var boots = me.GetComponent<GravityBootsEffect>();
            match.Block(me);
            match.Move(me, 1f, 0f);
            World.Advance(0.8f);
            Assert.Equal(40f, Game.Lost(foe), 2);
            World.Advance(3f);
            // The flight outlasts the three seconds of Gravity Boots alone: it is still on at 3.8
            // s and ended by 4.1 s.
            Assert.True(boots.Flying);
            World.Advance(0.3f);
            Assert.False(boots.Flying);
        }

        [Fact]
        public void PhantomDrillCloaksLongerThenRamsUnseen()
        {
            var (match, me, foe) = Game.Duel(2f, "Ghost Cloak", "Helldiver", "Phantom Drill");
            match.Block(me);
            World.Advance(0.8f);
            Assert.Equal(45f, Game.Lost(foe), 2);
            Assert.True(foe.data.isSilenced);
            // The cloak speed lasts past 3.1 s and ends by 3.3 s, longer than Ghost Cloak alone.
            World.Advance(2.3f);
            Assert.Equal(1.2f, me.data.stats.movementSpeed, 3);
            World.Advance(0.2f);
            Assert.Equal(1f, me.data.stats.movementSpeed, 3);
        }

        [Fact]
        public void GravbootDiveDashesAlongTheAimFromAnEmptyJump()
        {
            var (match, me, foe) = Game.Duel(4f, "Gravboot Dive");
            match.Jump(me);
            World.Advance(0.1f);
            // The third jump, made after two others, is the empty jump that dashes along the aim
            // set here toward the foe.
            match.Jump(me);
            World.Advance(0.1f);
            Vector2 from = me.transform.position;
            Vector2 toFoe = (Vector2)foe.transform.position - from;
            match.Aim(me, toFoe.x, toFoe.y);
            match.Jump(me);
            World.Advance(0.15f);
            // In 0.15 s the dash covers 6 to 9 units, and then it meets the foe for 35.
            Assert.InRange(((Vector2)me.transform.position - from).magnitude, 6f, 9f);
            World.Advance(0.3f);
            Assert.Equal(35f, Game.Lost(foe), 2);
        }
    }
}
