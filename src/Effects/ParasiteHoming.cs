/*
 * Steers a fired bullet toward an enemy player. ParasiteEffect adds the component and calls Setup
 * right away, which caches components and the terrain mask and enables steering only when every
 * tuning value is positive and a MoveTransform and owner exist. Each Update after a short delay
 * and until the steer time ends, FindTarget picks the lowest-scoring enemy in cone, range and line
 * of sight. The velocity is then rotated toward that enemy by at most turnRate times the frame
 * time, with its speed kept.
 */
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Steering attached to the gun's real bullet. It rotates the projectile's own MoveTransform
    /// velocity toward the best visible enemy player in a narrow cone, pauses while the bullet is
    /// drilling terrain, and disables itself once its steer time runs out. Cloaked enemies are
    /// not locked.
    /// </summary>
    public class ParasiteHoming : MonoBehaviour
    {
        /// <summary>
        /// Static NonAlloc buffers of 8 results, shared by all homing bullets.
        /// </summary>
        private static readonly Collider2D[] Overlaps = new Collider2D[8];
        private static readonly RaycastHit2D[] Hits = new RaycastHit2D[8];


        /// <summary>
        /// Seconds after the shot before the bullet starts to steer.
        /// </summary>
        internal const float StartDelay = 0.05f;
        /// <summary>
        /// Default steer time; Setup clamps any given value to 0.1–6 seconds.
        /// </summary>
        internal const float MaxSteerTime = 1.5f;
        internal const float MaxHalfCone = 36f;
        internal const float MaxTurnRate = 200f;

        private MoveTransform move;
        private ProjectileHit proj;
        private Player owner;
        private bool hasDrill;
        private int terrainMask;
        private float turnRate;
        private float cone;
        private float range;
        private float steerTime = MaxSteerTime;
        private float age;

        /// <summary>
        /// A seeker turn rate of 900 clamps to 720, a normal one of 250 to MaxTurnRate; any zero
        /// value leaves the component disabled.
        /// </summary>
        internal void Setup(Player shooter, float turnDegPerSec, float coneDeg, float maxRange,
            float steerSeconds = MaxSteerTime, bool seeker = false)
        {
            owner = shooter;
            // Turn rate and cone are capped; Gilded Seeker tuning gets wider caps.
            turnRate = Mathf.Clamp(turnDegPerSec, 0f, seeker ? 720f : MaxTurnRate);
            cone = Mathf.Clamp(coneDeg, 0f, seeker ? 90f : MaxHalfCone);
            range = Mathf.Max(0f, maxRange);
            steerTime = Mathf.Clamp(steerSeconds, 0.1f, 6f);
            age = 0f;
            move = GetComponent<MoveTransform>();
            proj = GetComponent<ProjectileHit>();
            // Counts drills on inactive children too.
            hasDrill = GetComponentInChildren<RayHitDrill>(true) != null;
            var trail = GetComponent<RayCastTrail>();
            terrainMask = trail != null ? (int)trail.mask : Physics2D.DefaultRaycastLayers;
            enabled = owner != null && move != null && turnRate > 0f && cone > 0f && range > 0f;
        }

        /// <summary>
        /// True while a drilling bullet should not be steered: while its projectile hit is not yet
        /// sending collisions or allowed to spawn objects, or while it sits inside terrain.
        /// </summary>
        private bool Drilling()
        {
            if (!hasDrill) return false;
            // The projectile-state check comes first, so a drilling bullet with collisions
            // switched off stays unsteered without a physics query.
            if (proj != null && (!proj.isAllowedToSpawnObjects || !proj.sendCollisions)) return true;
            int count = Physics2D.OverlapPointNonAlloc(transform.position, Overlaps, terrainMask);
            for (int i = 0; i < count; i++)
            {
                var c = Overlaps[i];
                if (c == null || c.isTrigger || c.GetComponentInParent<Player>() != null
                    || c.GetComponentInParent<ProjectileHit>() != null) continue;
                return true;
            }
            return false;
        }

        private void Update()
        {
            if (move == null || owner == null || PlayerManager.instance == null)
            {
                enabled = false;
                return;
            }
            float dt = TimeHandler.deltaTime;
            // A non-positive time step, such as a pause, does not advance age.
            if (dt <= 0f) return;
            age += dt;
            if (age < StartDelay) return;
            // Past the steer time the component disables itself and stops steering for good.
            if (age > steerTime) { enabled = false; return; }
            if (Drilling()) return;

            Vector3 velocity = move.velocity;
            Vector2 v = velocity;
            float speed = v.magnitude;
            // Bullets slower than 1 unit per second are not steered.
            if (speed < 1f) return;

            Vector2 pos = transform.position;
            Player target = FindTarget(pos, v);
            if (target == null) return;

            Vector2 to = (Vector2)target.transform.position - pos;
            float maxTurn = turnRate * dt;
            // With turn rate 200 and dt 0.02 the cap is 4 degrees, so a target 30 degrees off
            // turns the bullet 4 degrees this frame.
            float delta = Mathf.Clamp(Vector2.SignedAngle(v, to), -maxTurn, maxTurn);
            float r = delta * Mathf.Deg2Rad;
            float cos = Mathf.Cos(r);
            float sin = Mathf.Sin(r);
            // Standard 2D rotation of the velocity by delta.
            Vector2 rotated = new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);

            // Preserve MoveTransform's existing speed; only the direction of the velocity changes.
            float actual = rotated.magnitude;
            if (actual < 0.0001f) return;
            // Rescales to the original speed so rounding in the rotation cannot change it.
            rotated *= speed / actual;
            // Keeps the velocity's z component unchanged.
            move.velocity = new Vector3(rotated.x, rotated.y, velocity.z);
        }

        /// <summary>
        /// Score is angle plus half the distance: 10 degrees at 20 units scores 20, 2 degrees at 30
        /// scores 17 and wins.
        /// </summary>
        private Player FindTarget(Vector2 pos, Vector2 v)
        {
            Player best = null;
            float bestScore = float.MaxValue;
            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count; i++)
            {
                var p = players[i];
                // Skips the owner, dead or inactive players and teammates.
                if (p == null || p == owner || p.data == null || p.data.dead
                    || !p.gameObject.activeInHierarchy || p.teamID == owner.teamID) continue;
                var ghost = p.GetComponent<GhostCloakEffect>();
                if (ghost != null && ghost.Cloaked) continue;

                Vector2 to = (Vector2)p.transform.position - pos;
                float d = to.magnitude;
                // Very close targets are skipped, which also keeps the division by d away from
                // zero.
                if (d > range || d < 0.05f) continue;
                float angle = Vector2.Angle(v, to);
                if (angle > cone) continue;
                float score = angle + d * 0.5f;
                if (score >= bestScore) continue;
                // Line of sight is cast only for a candidate that would beat the current best.
                if (!ClearLine(pos, to / d, d)) continue;
                bestScore = score;
                best = p;
            }
            return best;
        }

        /// <summary>
        /// Any terrain collider that is not a trigger, the bullet's own hierarchy, a player or a
        /// projectile blocks the line.
        /// </summary>
        private bool ClearLine(Vector2 from, Vector2 dir, float dist)
        {
            int count = Physics2D.RaycastNonAlloc(from, dir, Hits, dist, terrainMask);
            for (int i = 0; i < count; i++)
            {
                var c = Hits[i].collider;
                if (c == null || c.isTrigger || Hits[i].distance <= 0f
                    || c.transform.root == transform.root || c.GetComponentInParent<Player>() != null
                    || c.GetComponentInParent<ProjectileHit>() != null) continue;
                return false;
            }
            return true;
        }
    }
}
