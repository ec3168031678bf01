/*
 * Turns a jump press in mid-air with no jumps left into a fixed-distance dash along the aim.
 * LateUpdate detects the press and StartDive writes a dash velocity into PlayerVelocity's private
 * velocity field by reflection, then registers the component in the static Diving map under that
 * PlayerVelocity. TickDive, driven from PlayerVelocity.FixedUpdate while that entry exists,
 * re-applies the velocity each physics tick, rams enemies near the tick's path and trims the speed
 * when the dive ends. Update ends any dive that is not ticked within 0.5 s. Damage and launches
 * come from the local player, and the dive and ram effects reach other clients by RPC.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Gravboot Dive — a mid-air jump with no jumps left dashes a set distance along the aim, ramming enemies on the way.
    public class GravbootDiveEffect : StackingEffect, IBooksReset
    {
        private const float ExitFraction = 0.3f; // share of the dash speed kept when the dive ends

        /// <summary>
        /// One entry per PlayerVelocity being dived. StartDive overwrites it, and EndDive removes
        /// it only when this component still owns it, so a stale component never drops a newer
        /// owner's dive.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, GravbootDiveEffect> Diving = new Dictionary<PlayerVelocity, GravbootDiveEffect>();
        /// <summary>
        /// Reflection handle for the private velocity. If it is null, StartDive does nothing and
        /// TickDive ends the dive at once.
        /// </summary>
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        internal static readonly Color Thrust = new Color(0.65f, 0.85f, 1f, 1f);

        /// <summary>
        /// One-shot log flags. They are static, so each message appears once for all players
        /// together, not once per player.
        /// </summary>
        private static bool logged;
        private static bool loggedTick;
        private static bool loggedRam;
        private static bool warnedTick;

        private PlayerJump boundJump;
        /// <summary>
        /// Frame on which the bound jump component last fired JumpAction. LateUpdate ignores a
        /// press on that frame, so a real jump never also dives.
        /// </summary>
        private int lastJumpFrame = -1;
        /// <summary>
        /// Cooldown end in Time.time. StartDive sets it, and so does the dive RPC when it arrives.
        /// </summary>
        private float readyAt;

        private PlayerVelocity diveVel;
        private Vector2 diveDir;
        private Vector2 diveStart;
        /// <summary>
        /// Remaining dash distance in units and a safety time budget in seconds. IsDiving and the
        /// end test in TickDive both read them.
        /// </summary>
        private float diveLeft;
        private float diveTimeLeft;
        private float diveStartedAt;
        /// <summary>
        /// Physics ticks applied this dive. If it stays at zero, Update concludes TickDive is not
        /// being called.
        /// </summary>
        private int ticks;
        private readonly HashSet<int> rammed = new HashSet<int>();

        internal bool IsDiving { get { return diveVel != null && diveLeft > 0f; } }

        /// <summary>
        /// The configured speed, floored at 5 u/s so the distance/Speed divisions below stay
        /// bounded.
        /// </summary>
        private static float Speed { get { return Mathf.Max(5f, BooksConfig.DiveSpeed.Value); } }

        protected override void Awake()
        {
            base.Awake();
            Books.Track(this);
        }

        private void Start()
        {
            BindJump();
        }

        private void OnDisable()
        {
            // Ends the dive so a disabled component leaves no entry in Diving.
            EndDive();
        }

        private void OnDestroy()
        {
            EndDive();
            Books.Untrack(this);
            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }
        }

        public void BooksReset()
        {
            EndDive();
            // Ending the dive and zeroing readyAt also clears any cooldown.
            readyAt = 0f;
        }

        // Follow the player's current jump component so a real jump never doubles as a dive.
        private void BindJump()
        {
            PlayerJump jump = data != null ? data.jump : null;
            if (jump == boundJump)
            {
                return;
            }
            if (boundJump != null)
            {
                boundJump.JumpAction -= OnJump;
            }
            boundJump = jump;
            if (boundJump != null)
            {
                boundJump.JumpAction += OnJump;
            }
        }

        private void OnJump()
        {
            lastJumpFrame = Time.frameCount;
        }

        private void Update()
        {
            // Every 60 frames the subscription is checked again, in case data.jump was replaced.
            if (Time.frameCount % 60 == 0)
            {
                BindJump();
            }
            // If no tick has landed 0.5 s after the start, the dive is abandoned so the player is
            // not left registered forever. The warning is logged once.
            if (diveVel != null && ticks == 0 && Time.time - diveStartedAt > 0.5f)
            {
                if (!warnedTick)
                {
                    warnedTick = true;
                    Plugin.Log?.LogWarning("[RR BOOKS] Gravboot Dive started but PlayerVelocity.FixedUpdate never ticked it: BooksDivePatch is not running.");
                }
                EndDive();
            }
        }

        private void LateUpdate()
        {
            if (data == null || data.input == null || !Util.Players.IsLocal(data))
            {
                return;
            }
            GeneralInput input = data.input;
            // Only a press made this frame that the real jump did not consume can start a dive.
            if (!input.jumpWasPressed || lastJumpFrame == Time.frameCount)
            {
                return;
            }
            if (data.dead || !data.isPlaying || data.isStunned || input.stunnedInput || IsDiving || Time.time < readyAt)
            {
                return;
            }
            // only a jump press in mid-air with no jumps left (and not off a wall or a fresh jump)
            if (data.isGrounded || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f || data.sinceJump < 0.1f)
            {
                return;
            }
            // Falls back from aim, to last aim, to movement input, and needs a length of at least
            // 0.1, since the squared length must be at least 0.01.
            Vector2 dir = input.aimDirection;
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = input.lastAimDirection;
            }
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = input.direction;
            }
            if (dir.sqrMagnitude < 0.01f)
            {
                return;
            }
            StartDive(dir.normalized);
        }

        private void StartDive(Vector2 dir)
        {
            PlayerVelocity pv = data.playerVel;
            if (pv == null || VelocityField == null)
            {
                return;
            }
            // Distance is clamped to 0.5–30 units, and the cooldown is at least 0.2 s.
            float distance = Mathf.Clamp(BooksConfig.DiveDistance.Value, 0.5f, 30f);
            readyAt = Time.time + Mathf.Max(0.2f, BooksConfig.DiveCooldown.Value);
            diveDir = dir;
            diveLeft = distance;
            // Time budget is the nominal duration × 1.6 + 0.05 s. For example, 10 units at 40 u/s
            // gives 0.25 × 1.6 + 0.05 = 0.45 s.
            diveTimeLeft = distance / Speed * 1.6f + 0.05f;
            diveVel = pv;
            diveStart = transform.position;
            diveStartedAt = Time.time;
            ticks = 0;
            rammed.Clear();
            Diving[pv] = this;
            // The dash velocity is set at once, so motion starts before the first tick.
            VelocityField.SetValue(pv, dir * Speed);

            float seconds = distance / Speed;
            // Called locally and also sent to the other clients, so every client plays the
            // effects. The seconds value is the nominal dash duration.
            RPCA_BooksGravDive(player.playerID, dir.x, dir.y, seconds);
            if (Util.Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(GravbootDiveEffect), nameof(RPCA_BooksGravDive), player.playerID, dir.x, dir.y, seconds);
            }
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo(string.Format("[RR BOOKS] Gravboot Dive: first dive ({0:0.#} units at {1:0} u/s, dir {2:0.##},{3:0.##}).", distance, Speed, dir.x, dir.y));
            }
        }

        // Driven from PlayerVelocity.FixedUpdate while this player is in Diving.
        internal void TickDive(PlayerVelocity pv)
        {
            if (pv == null || pv != diveVel || VelocityField == null)
            {
                EndDive();
                return;
            }
            float speed = Speed;
            // Physics dt scaled by the game time scale. At a time scale of 0 the tick returns
            // without progress, but the end checks above it still run.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            bool canDive = data != null && !data.dead && data.isPlaying && !data.isStunned;
            if (diveLeft <= 0.001f || diveTimeLeft <= 0f || !canDive)
            {
                // leave the dive with only part of the dash speed along its direction
                Vector2 v = (Vector2)VelocityField.GetValue(pv);
                // On exit, speed along the dive is cut to 30% of dash speed and the sideways part
                // is kept. For example, at speed 40 with 40 along the dive: keep = 12, so 28 is
                // removed. Speed already below 12 is left alone.
                float along = Vector2.Dot(v, diveDir);
                float keep = speed * ExitFraction;
                if (along > keep)
                {
                    VelocityField.SetValue(pv, v - diveDir * (along - keep));
                }
                EndDive();
                return;
            }
            if (dt <= 0f)
            {
                return;
            }
            // The last tick slows down to land exactly on the distance. With diveLeft 0.3, speed
            // 40 and dt 0.02, 0.8 > 0.3, so step = 15 u/s, which covers 0.3.
            float step = speed * dt > diveLeft ? diveLeft / dt : speed;
            VelocityField.SetValue(pv, diveDir * step);
            Vector2 pos = transform.position;
            // Rams along the segment this tick's velocity should cover, starting from the current
            // position.
            Ram(pos, pos + diveDir * step * dt);
            // Counts the commanded travel, not the measured movement, so being stopped by a wall
            // still uses up the distance.
            diveLeft -= step * dt;
            diveTimeLeft -= dt;
            ticks++;
        }

        // Hit every enemy close to this tick's path once per dive; a blocking enemy takes no damage or launch.
        private void Ram(Vector2 from, Vector2 to)
        {
            if (PlayerManager.instance == null || player == null)
            {
                return;
            }
            float radius = Util.Players.Radius(player);
            // Ram damage is scaled by the Rage Knight multiplier. Damage and launch are floored at
            // 0, and zero skips them.
            float damage = Mathf.Max(0f, BooksConfig.DiveRamDamage.Value) * RageKnightEffect.DamageMultiplier(player);
            float launch = Mathf.Max(0f, BooksConfig.DiveRamLaunch.Value);
            foreach (Player other in PlayerManager.instance.players)
            {
                if (!Books.IsEnemy(player, other) || rammed.Contains(other.playerID))
                {
                    continue;
                }
                Vector2 target = other.transform.position;
                Vector2 path = to - from;
                // Projects the enemy onto the segment with t clamped to 0–1. A near-zero segment
                // checks against its start point.
                float t = path.sqrMagnitude > 1e-06f ? Mathf.Clamp01(Vector2.Dot(target - from, path) / path.sqrMagnitude) : 0f;
                Vector2 closest = from + path * t;
                // Hits when the centres are within both radii plus 0.3 units.
                if ((target - closest).magnitude > radius + Util.Players.Radius(other) + 0.3f)
                {
                    continue;
                }
                // Recorded before the block check, so a blocking enemy is also skipped for the
                // rest of this dive.
                rammed.Add(other.playerID);
                bool blocked = Books.IsBlocking(other);
                if (!blocked)
                {
                    HealthHandler health = other.data.healthHandler;
                    if (health != null && damage > 0f)
                    {
                        health.CallTakeDamage(diveDir * damage, target, null, player, true);
                    }
                    if (launch > 0f)
                    {
                        // The launch tilts up by 0.3 and is normalised. A dive of (1,0) launches
                        // along about (0.96, 0.29) × launch.
                        Launch.Send(other, (diveDir + Vector2.up * 0.3f).normalized * launch, 0.6f);
                    }
                }
                // The effects sit halfway between the nearest path point and the enemy. They are
                // sent to all clients even when the ram is blocked.
                Vector2 at = Vector2.Lerp(closest, target, 0.5f);
                RPCA_BooksGravRam(at.x, at.y, diveDir.x, diveDir.y, blocked);
                if (Util.Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(GravbootDiveEffect), nameof(RPCA_BooksGravRam), at.x, at.y, diveDir.x, diveDir.y, blocked);
                }
                if (!loggedRam)
                {
                    loggedRam = true;
                    Plugin.Log?.LogInfo(string.Format("[RR BOOKS] Gravboot Dive: first ram ({0:0} damage, blocked {1}).", damage, blocked));
                }
            }
        }

        private void EndDive()
        {
            // The first dive that ends after at least one tick logs the distance moved, to show
            // that ticking works.
            if (diveVel != null && ticks > 0 && !loggedTick)
            {
                loggedTick = true;
                float moved = ((Vector2)transform.position - diveStart).magnitude;
                Plugin.Log?.LogInfo(string.Format("[RR BOOKS] Gravboot Dive OK (BooksDivePatch is running): moved {0:0.00} units in {1} physics ticks.", moved, ticks));
            }
            GravbootDiveEffect owner;
            if (diveVel != null && Diving.TryGetValue(diveVel, out owner) && owner == this)
            {
                Diving.Remove(diveVel);
            }
            diveVel = null;
            diveLeft = 0f;
            diveTimeLeft = 0f;
        }

        [UnboundRPC]
        public static void RPCA_BooksGravDive(int playerID, float dx, float dy, float seconds)
        {
            try
            {
                Player p = Util.Players.ById(playerID);
                if (p == null || p.data == null || p.data.dead)
                {
                    return;
                }
                GravbootDiveEffect dive = p.GetComponent<GravbootDiveEffect>();
                if (dive != null)
                {
                    dive.readyAt = Time.time + Mathf.Max(0.2f, BooksConfig.DiveCooldown.Value);
                }
                Util.Sfx.Play("books_gravdive", 0.8f, UnityEngine.Random.Range(0.95f, 1.08f));
                if (GhostCloakEffect.IsHiddenHere(p))
                {
                    return;
                }
                float scale = Mathf.Max(0.6f, Mathf.Abs(p.transform.lossyScale.x));
                Vector2 pos = p.transform.position;
                Vector2 dir = new Vector2(dx, dy);
                RazorStreak.Spawn(p.transform, Mathf.Clamp(seconds, 0.05f, 1f) + 0.05f, scale, Thrust);
                UnlockFx.Flash(pos, 2.6f, new Color(0.9f, 0.96f, 1f, 1f), 0.18f, 31);
                // The ring is placed 0.4 units behind the diver, opposite the dive direction.
                UnlockFx.Ring(pos - dir * 0.4f, 0.3f, 2.4f, Thrust, 0.26f, 30);
                GamefeelManager.GameFeel(dir * 0.7f);
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("Gravboot Dive FX failed: " + e.Message);
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksGravRam(float x, float y, float dx, float dy, bool blocked)
        {
            try
            {
                Vector2 pos = new Vector2(x, y);
                UnlockFx.Flash(pos, blocked ? 1.6f : 3f, new Color(0.9f, 0.97f, 1f, 1f), 0.2f, 31);
                UnlockFx.Ring(pos, 0.3f, blocked ? 1.3f : 2.5f, Thrust, 0.28f, 30);
                if (!blocked)
                {
                    UnlockFx.Star(pos, 2.4f, Color.white, 0.22f);
                }
                Util.Sfx.Play("ram", blocked ? 0.45f : 0.85f, UnityEngine.Random.Range(1.05f, 1.15f));
                GamefeelManager.GameFeel(new Vector2(dx, dy) * 1.1f);
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("Gravboot Dive ram FX failed: " + e.Message);
            }
        }
    }
}
