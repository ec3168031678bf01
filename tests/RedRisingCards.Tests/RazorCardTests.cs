/*
 * Runs duels through the Game, Match and World test hosts to check the Razor melee weapon and its
 * add-on cards. A fire tap cuts without spawning a projectile, and a held fire throws a javelin
 * that can carve a thin wall. Walls stop the cut, and a swing stops an incoming bullet. Each
 * add-on changes reach, damage, movement or cooldown. Each test sets up a duel, fires or blocks,
 * advances simulated time, then reads the foe's lost health, positions, carve children or live
 * projectile count.
 */
using System.Linq;
using RedRisingCards.Host;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    // The Razor cards (shared/jobs.md J12-J14, J29, J34, J47) and the platform cuts (J50).
    public class RazorCardTests
    {
        /// <summary>
        /// Counts live projectiles by their ProjectileHit components. A count of zero after a Razor
        /// tap shows the cut spawned no bullet, and zero after a swing shows the incoming bullet
        /// was removed.
        /// </summary>
        private static int Bullets() => Object.FindObjectsOfType<ProjectileHit>().Length;

        [Fact]
        public void RazorTapCutsWithoutABulletAndAHeldFireThrowsAJavelinThroughAThinWall()
        {
            var (match, me, foe) = Game.Duel(-1f, "Razor");
            match.Fire(me);
            Assert.Equal(0, Bullets());
            World.Advance(0.1f);
            Assert.Equal(60f, Game.Lost(foe), 2);

            // Moving the foe to x 4 sets up the throw, so the 192.5 checked below is measured only
            // against the health read just before the 0.6 s hold.
            Game.Place(foe, 4f);
            GameObject wall = match.AddGround(0f, 0.5f, 0.5f, 4f);
            World.Advance(0.5f);
            float before = Game.Lost(foe);
            match.Fire(me, 0.6f);
            World.Advance(0.5f);
            Assert.Equal(192.5f, Game.Lost(foe) - before, 1);
            // The wall only gains a child named "lel-carve" once something has carved it, here the
            // javelin passing through.
            Assert.NotNull(wall.transform.Find("lel-carve"));
        }

        [Fact]
        public void JavelinPastAnEnemyOfAnotherTeamLeavesThePlatformBehindWhole()
        {
            Match match = Game.Arena();
            match.AddGround(0f, -4f, 80f, 5f);
            Player me = match.AddPlayer(-4f, 0f, 1);
            Player foe = match.AddPlayer(0f, 0f, 0);
            match.Pick(me, "Razor");
            World.Advance(0.5f);
            // Raising both max and current health to 1000 keeps the foe alive, so the test can
            // check the hit and the wall together. The owner is on team 1 and the foe on team 0.
            foe.data.maxHealth = foe.data.health = 1000f;
            GameObject wall = match.AddGround(1.5f, 0.5f, 0.5f, 4f);
            // The throw grazes the enemy's head: only the cut check's cast of the javelin's size meets it.
            match.Aim(me, 1f, 0.15f);
            match.Fire(me, 0.6f);
            World.Advance(0.5f);
            Assert.True(Game.Lost(foe) > 0f);
            // The wall at x 1.5 lies past the foe. It is hurt, yet the wall stays without a carve
            // child.
            Assert.Null(wall.transform.Find("lel-carve"));
        }

        [Fact]
        public void RazorCutDoesNotReachThroughAWall()
        {
            var (match, me, foe) = Game.Duel(-1f, "Razor");
            match.AddGround(-2.5f, 0.5f, 0.6f, 4f);
            match.Fire(me);
            World.Advance(0.1f);
            // With a wall at x -2.5 the cut lands nothing, and the foe's loss stays exactly 0.
            Assert.Equal(0f, Game.Lost(foe));
        }

        [Fact]
        public void RazorSwingStopsABulletComingIn()
        {
            var (match, me, foe) = Game.Duel(4f, "Razor");
            match.Aim(foe, -1f, 0f);
            match.Fire(foe);
            World.Advance(0.05f);
            // The swing starts 0.05 s after the foe fires, while that bullet is still in flight.
            match.Fire(me);
            World.Advance(0.3f);
            Assert.Equal(100f, me.data.health);
            Assert.Equal(0, Bullets());
        }

        [Fact]
        public void ReaperScytheReachesFurtherHitsHarderAndPullsIn()
        {
            var (match, me, foe) = Game.Duel(0.5f, "Razor", "Reaper Scythe");
            match.Fire(me);
            World.Advance(0.2f);
            // With Reaper Scythe the cut costs 108 instead of Razor's 60, and the foe ends left of
            // its starting x of 0.5.
            Assert.Equal(108f, Game.Lost(foe), 2);
            Assert.True(foe.transform.position.x < 0.5f);
        }

        [Fact]
        public void ReaperScytheDoesNothingWithoutRazor()
        {
            var (match, me, foe) = Game.Duel(0.5f, "Reaper Scythe");
            match.Fire(me);
            World.Advance(0.3f);
            // Without Razor, Reaper Scythe changes nothing: the shot costs the plain 55.
            Assert.Equal(55f, Game.Lost(foe), 2);
        }

        [Fact]
        public void TwinRazorsCutLighterAndLungeTowardTheEnemy()
        {
            var (match, me, foe) = Game.Duel(-1f, "Razor", "Reaper Scythe", "Twin Razors");
            float from = me.transform.position.x;
            match.Fire(me);
            World.Advance(0.05f);
            // The cut (51) and the lunge's contact (30).
            Assert.Equal(51f + 30f, Game.Lost(foe), 2);
            World.Advance(0.3f);
            // During the further 0.3 s the owner has moved 2.5 to 4.5 units right of where it
            // fired.
            Assert.InRange(me.transform.position.x - from, 2.5f, 4.5f);
        }

        [Fact]
        public void WillowWaySpinsTheBladeOnABlockAndCutsBehind()
        {
            var (match, me, foe) = Game.Duel(-6f, "Razor", "Willow Way");
            match.Block(me);
            World.Advance(0.2f);
            // Only a block is used here, and the foe at x -6 still loses 75 to the spun blade.
            Assert.Equal(75f, Game.Lost(foe), 2);
        }

        [Fact]
        public void ReapingStrokeDoublesACutOnAWeakEnemyAndRefundsBlockTime()
        {
            var (match, me, foe) = Game.Duel(-1f, "Razor", "Reaping Stroke");
            foe.data.health = 400f;
            me.data.block.counter = 0f;
            match.Fire(me);
            World.Advance(0.05f);
            // 120 is twice the plain 60 cut. The block counter, zeroed before firing, ends between
            // 1.5 and 1.7.
            Assert.Equal(120f, 400f - foe.data.health, 2);
            Assert.InRange(me.data.block.counter, 1.5f, 1.7f);
        }

        [Fact]
        public void RazorLashPullsAnEnemyBeyondReachAtMostEveryTwoSeconds()
        {
            var (match, me, foe) = Game.Duel(2f, "Razor", "Razor Lash");
            match.Fire(me);
            World.Advance(0.1f);
            Assert.Equal(60f, Game.Lost(foe), 2);
            // At x 2 the foe starts out of reach, so landing the 60 and ending left of x 1.5 shows
            // the lash pulled it in.
            Assert.True(foe.transform.position.x < 1.5f);
            Game.Place(foe, 2f);
            World.Advance(0.3f);
            match.Fire(me);
            World.Advance(0.1f);
            // A second fire 0.4 s after the first lands nothing, because the total stays 60.
            Assert.Equal(60f, Game.Lost(foe), 2);
            World.Advance(1.6f);
            match.Fire(me);
            World.Advance(0.1f);
            // The third fire comes about 2.1 s after the first (0.1 + 0.3 + 0.1 + 1.6), so the
            // lash is ready and the total doubles to 120.
            Assert.Equal(120f, Game.Lost(foe), 2);
        }
    }
}
