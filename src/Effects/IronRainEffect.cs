/*
 * Turns a block pressed while airborne and holding down into a fast dive that ends in a damaging
 * shockwave. OnBlock runs only on the owner's client, starts the dive there and sends RPCA_Slam so
 * the other clients start their own copy, which shows only the visuals. On the owner, StartSlam
 * registers the player's PlayerVelocity in the static Slamming map, and TickSlam overwrites that
 * velocity with a steered downward vector for as long as the entry stays. FixedUpdate on the owner
 * watches for grounding or a stalled descent and calls Land, which hits enemies and then
 * broadcasts RPCA_Shockwave for the crater and effects. EndSlam is the shared teardown that every
 * exit path goes through.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using RedRisingCards.Terrain;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Iron Rain (Helldivers 2): blocking while airborne sends the player straight down at high speed,
    // so gravity does not fight the dive. On impact a shockwave damages and launches enemies,
    // smashes a small crater and (optionally) reloads, and extra copies widen the blast.
    public class IronRainEffect : StackingEffect
    {
        // Airborne dives the owner is currently in, keyed by their velocity component, so the
        // whole dive is driven downward regardless of current velocity.
        internal static readonly Dictionary<PlayerVelocity, IronRainEffect> Slamming = new Dictionary<PlayerVelocity, IronRainEffect>();

        /// <summary>
        /// Reflection handle to PlayerVelocity's private velocity field; if the lookup yields null,
        /// TickSlam drops its map entry instead of steering and Land skips zeroing the velocity.
        /// </summary>
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        private static readonly Color RainColor = new Color(1f, 0.78f, 0.35f, 1f);

        /// <summary>
        /// Static, so the first-dive and first-landing messages are logged once across all
        /// instances, not once per player.
        /// </summary>
        private static bool loggedSlam;
        private static bool loggedLand;

        private Block block;
        private bool slamming;
        private float slamTime;
        /// <summary>
        /// The velocity this instance registered in Slamming; it is set only on the owner, so on
        /// remote clients it stays null and EndSlam has no map entry to remove.
        /// </summary>
        private PlayerVelocity slamVel;
        private Vector2 lastPos;
        /// <summary>
        /// Consecutive owner ticks in which the player barely moved down; two in a row count as
        /// having hit something.
        /// </summary>
        private int stallTicks;
        private ParticleSystem trail;
        private SpriteRenderer glow;

        internal bool IsSlamming { get { return this.slamming; } }

        protected override void Awake()
        {
            base.Awake();
            // Cached once so Start and OnDestroy subscribe and unsubscribe on the same Block
            // instance.
            this.block = this.data != null ? this.data.block : null;
        }

        private void Start()
        {
            if (this.block != null)
            {
                this.block.BlockAction += this.OnBlock;
            }

            this.trail = Visuals.MakeEmitter(this.transform, "RR_IronRainTrail", new Color(1f, 0.92f, 0.7f), new Color(1f, 0.55f, 0.15f),
                3f, 7f, 0.25f, 0.55f, 0.35f, 110f, 12f);
            if (this.trail != null)
            {
                // Rotating -90 degrees about X turns the emitter's forward axis to point up in
                // local space.
                this.trail.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            }

            this.glow = Visuals.MakeWorldSprite("RR_IronRainGlow", this.transform, Visuals.GlowSprite, RainColor, this.gameObject.layer, 17);
            this.glow.transform.localPosition = new Vector3(0f, -0.55f, 0f);
            this.glow.transform.localScale = new Vector3(1.8f, 1.2f, 1f);
            // Kept hidden until StartSlam enables it.
            this.glow.enabled = false;
        }

        private void OnDisable()
        {
            // Ending the dive here keeps a disabled component from leaving its entry in Slamming
            // or its trail running.
            this.EndSlam();
        }

        private void OnDestroy()
        {
            if (this.block != null)
            {
                this.block.BlockAction -= this.OnBlock;
            }

            this.EndSlam();
            if (this.trail != null)
            {
                UnityEngine.Object.Destroy(this.trail.gameObject);
            }

            if (this.glow != null)
            {
                UnityEngine.Object.Destroy(this.glow.gameObject);
            }
        }

        internal bool WantsSlam()
        {
            // An active dive cannot be restarted until it ends.
            if (this.slamming || this.data == null || this.data.dead || !this.data.isPlaying || this.data.input == null)
            {
                return false;
            }

            // Only the local owner decides; other clients begin their copy through RPCA_Slam.
            if (!Players.IsLocal(this.data) || this.data.isGrounded || this.data.isWallGrab || this.data.isStunned)
            {
                return false;
            }

            // The player must hold down past -0.4, e.g. a stick reading of -0.5 qualifies while
            // -0.3 does not.
            return this.data.input.direction.y < -0.4f;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (!this.WantsSlam())
            {
                return;
            }

            // The local dive starts before the RPC, so the owner never waits on the network.
            this.StartSlam();
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(IronRainEffect), nameof(RPCA_Slam), this.player.playerID);
            }
        }

        [UnboundRPC]
        public static void RPCA_Slam(int playerID)
        {
            // A disabled copy on a remote client ignores the call and shows no dive.
            IronRainEffect effect = Find(playerID);
            if (effect != null && effect.isActiveAndEnabled)
            {
                effect.StartSlam();
            }
        }

        private static IronRainEffect Find(int playerID)
        {
            Player player = Players.ById(playerID);
            // Null when no player has this ID or the player lacks the component.
            return player != null ? player.GetComponent<IronRainEffect>() : null;
        }

        // The owner's client applies the downward velocity. Everywhere else it only shows the
        // trail and glow and plays the dive cue.
        private void StartSlam()
        {
            if (this.data == null)
            {
                return;
            }

            // Resetting the timer, stall count and last position means each dive's stall check
            // begins fresh from where the dive started.
            this.slamming = true;
            this.slamTime = 0f;
            this.stallTicks = 0;
            this.lastPos = this.transform.position;

            // Any GravityBootsEffect on the same object has its flight cancelled as the dive
            // begins.
            GravityBootsEffect boots = this.GetComponent<GravityBootsEffect>();
            if (boots != null)
            {
                boots.CancelFlight();
            }

            bool owner = Players.IsLocal(this.data);
            if (owner && this.data.playerVel != null)
            {
                this.slamVel = this.data.playerVel;
                // The indexer replaces any earlier entry for this velocity, so one player maps to
                // at most one diving instance.
                Slamming[this.slamVel] = this;
            }

            // While the player is hidden on this client by the ghost cloak, neither the trail nor
            // the glow appears.
            if (this.trail != null && !GhostCloakEffect.IsHiddenHere(this.player))
            {
                this.trail.Play();
            }

            if (this.glow != null)
            {
                this.glow.enabled = !GhostCloakEffect.IsHiddenHere(this.player);
            }

            Sfx.Play("dive", 0.7f, UnityEngine.Random.Range(0.95f, 1.05f));

            if (!loggedSlam)
            {
                loggedSlam = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"Iron Rain: first dive ({(owner ? "owner" : "remote")}, speed {Plugin.IronRainSlamSpeed.Value:0}).");
                }
            }
        }

        // Overrides the velocity while the owner's slam lasts, steered by the left/right the
        // player holds.
        internal void TickSlam(PlayerVelocity pv)
        {
            // A stale call, one after the dive ended or one for a velocity other than the
            // registered one, removes that key so it is not ticked again.
            if (!this.slamming || pv != this.slamVel || VelocityField == null)
            {
                Slamming.Remove(pv);
                return;
            }

            // The velocity is left alone without ending the dive; FixedUpdate ends it on its next
            // tick.
            if (this.data == null || this.data.dead || !this.data.isPlaying || this.data.isStunned)
            {
                return;
            }

            // Horizontal steer is the clamped stick x times the steer setting, e.g. 0.5 with a
            // setting of 10 gives 5 units sideways.
            float steer = this.data.input != null ? Mathf.Clamp(this.data.input.direction.x, -1f, 1f) * Mathf.Max(0f, Plugin.IronRainSteer.Value) : 0f;
            // Downward speed is at least 5 before the Planetfall multiplier, so a slam-speed
            // setting of 2 still dives at -5.
            VelocityField.SetValue(pv, new Vector2(steer, -Mathf.Max(5f, Plugin.IronRainSlamSpeed.Value) * PlanetfallEffect.SpeedMultiplier(this)));
        }

        private void FixedUpdate()
        {
            if (!this.slamming)
            {
                return;
            }

            // Scaling by TimeHandler.timeScale stops the dive clock while time is frozen, since dt
            // is then zero and the tick returns early.
            float dt = Time.fixedDeltaTime * TimeHandler.timeScale;
            if (dt <= 0f)
            {
                return;
            }

            this.slamTime += dt;
            // The dive lasts at least 0.2 seconds even if the setting is lower.
            float maxTime = Mathf.Max(0.2f, Plugin.IronRainMaxTime.Value);

            if (this.data == null || this.data.dead || !this.data.isPlaying || this.data.isStunned)
            {
                this.EndSlam();
                return;
            }

            if (!Players.IsLocal(this.data))
            {
                // Remote copies do no landing detection; if no shockwave RPC has ended the dive,
                // the visuals stop 0.5 seconds after the owner's time limit.
                if (this.slamTime > maxTime + 0.5f)
                {
                    this.EndSlam();
                }

                return;
            }

            Vector2 pos = this.transform.position;
            // After 0.06 seconds, a drop of under 0.03 since the last tick counts as stalled, e.g.
            // y going from 5.00 to 4.98.
            bool hemmed = this.slamTime > 0.06f && this.lastPos.y - pos.y < 0.03f;
            this.stallTicks = hemmed ? this.stallTicks + 1 : 0;
            this.lastPos = pos;

            // Grounding or two stalled ticks produce a shockwave, while running out of time ends
            // the dive without one.
            if (this.data.isGrounded || this.stallTicks >= 2)
            {
                this.Land();
            }
            else if (this.slamTime > maxTime)
            {
                this.EndSlam();
            }
        }

        private void Land()
        {
            // The blast centres just below the player, at 0.8 of the player's radius.
            Vector2 origin = (Vector2)this.transform.position + Vector2.down * Players.Radius(this.player) * 0.8f;
            float scale = PlanetfallEffect.RadiusMultiplier(this);
            int extra = this.Extra(3);
            // E.g. base radius 4, extra radius 0.25 and two extra copies at scale 1 give 4 × (1 +
            // 0.5) = 6.
            float radius = Mathf.Max(0f, Plugin.IronRainRadius.Value) * scale * (1f + Mathf.Max(0f, Plugin.IronRainExtraRadius.Value) * extra);
            float damage = Mathf.Max(0f, Plugin.IronRainDamage.Value) * PlanetfallEffect.DamageMultiplier(this) * (1f + Mathf.Max(0f, Plugin.IronRainExtraDamage.Value) * extra);
            // Launch grows with the square root of the radius multiplier, so a scale of 4 only
            // doubles it.
            float launch = Mathf.Max(0f, Plugin.IronRainLaunch.Value) * Mathf.Sqrt(scale);
            // The crater radius is capped to the range 0 to 6 whatever the settings are.
            float crater = Mathf.Clamp(Plugin.IronRainCrater.Value * scale, 0f, 6f);

            int hits = 0;
            // EndSlam removes the Slamming entry first, so TickSlam no longer overrides the
            // velocity, and the dive speed is then cleared.
            this.EndSlam();
            if (this.data.playerVel != null && VelocityField != null)
            {
                VelocityField.SetValue(this.data.playerVel, Vector2.zero);
            }

            if (PlayerManager.instance != null && radius > 0f)
            {
                foreach (Player other in PlayerManager.instance.players)
                {
                    // Teammates, dead or inactive players and the diver are never hit.
                    if (other == null || other == this.player || other.data == null || other.data.dead || other.teamID == this.player.teamID
                        || !other.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    Vector2 point = other.transform.position;
                    float distance = Vector2.Distance(point, origin);
                    // The target's own radius is subtracted, so a player counts once their body
                    // edge reaches the circle.
                    if (distance - Players.Radius(other) > radius)
                    {
                        continue;
                    }

                    // A blocking enemy takes neither the damage nor the launch.
                    if (other.data.block != null && other.data.block.IsBlocking())
                    {
                        continue;
                    }

                    hits++;
                    // Falloff scales only the launch, going from 1 at the centre to 0.6 at the
                    // edge, e.g. distance 3 in a radius of 6 gives 0.8; damage gets no falloff.
                    float falloff = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(distance / Mathf.Max(0.1f, radius)));
                    Vector2 dir = Launch.AwayAndUp(origin, point, 1.3f);
                    HealthHandler hp = other.data.healthHandler;
                    if (hp != null && damage > 0f)
                    {
                        hp.CallTakeDamage(dir * damage, point, null, this.player, true);
                    }

                    if (launch > 0f)
                    {
                        Launch.Send(other, dir * launch * falloff, 0.7f);
                    }
                }
            }

            // The owner runs the shockwave directly and also sends it to the other clients, where
            // it ends their copy of the dive.
            RPCA_Shockwave(this.player.playerID, origin.x, origin.y, radius, crater);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(IronRainEffect), nameof(RPCA_Shockwave), this.player.playerID, origin.x, origin.y, radius, crater);
            }

            PlanetfallEffect planetfall = this.GetComponent<PlanetfallEffect>();
            if (planetfall != null)
            {
                planetfall.OwnerLanded(origin);
            }

            // Reloading is a config switch and happens after the blast.
            if (Plugin.IronRainReloads.Value)
            {
                GunPass.Reload(this.player, "Iron Rain landing");
            }

            if (!loggedLand)
            {
                loggedLand = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"Iron Rain: first shockwave after {this.slamTime:0.00}s dive, {hits} enemies hit, crater {crater:0.#}.");
                }
            }
        }

        // Shockwave FX and crater on every client; enemies are hit on the owner.
        [UnboundRPC]
        public static void RPCA_Shockwave(int playerID, float x, float y, float radius, float crater)
        {
            // A failure in carving or the effects is logged as a warning and goes no further than
            // this handler.
            try
            {
                IronRainEffect effect = Find(playerID);
                if (effect != null)
                {
                    effect.EndSlam();
                }

                Vector2 point = new Vector2(x, y);
                if (crater > 0f)
                {
                    // A crater of 0 skips carving entirely.
                    CarveUtil.Circle(point, crater, CarveFilter.All, CarveUtil.ThinThickness);
                }

                // The minimum ring sizes keep a zero blast radius visible.
                UnlockFx.Ring(point, 0.4f, Mathf.Max(1f, radius), RainColor, 0.38f, 30);
                UnlockFx.Ring(point, 0.2f, Mathf.Max(0.8f, radius * 0.6f), Color.white, 0.25f, 30);
                UnlockFx.Flash(point, 3.2f, new Color(1f, 0.95f, 0.8f, 1f), 0.2f, 31);
                Sfx.Play("slam", 1f, UnityEngine.Random.Range(0.94f, 1.05f));
                GamefeelManager.GameFeel(Vector2.down * 2f);
            }
            catch (Exception e)
            {
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogWarning($"Iron Rain shockwave failed: {e.Message}");
                }
            }
        }

        // Local teardown: drops the owner's velocity hook, stops the trail and hides the glow.
        private void EndSlam()
        {
            // Called from several paths (disable, destroy, landing, the shockwave RPC); repeated
            // calls only reset state that is already cleared.
            this.slamming = false;

            IronRainEffect holder;
            // The entry is removed only while it still points at this instance, so another
            // instance's registration for the same velocity survives.
            if (this.slamVel != null && Slamming.TryGetValue(this.slamVel, out holder) && holder == this)
            {
                Slamming.Remove(this.slamVel);
            }

            this.slamVel = null;

            if (this.trail != null && this.trail.isPlaying)
            {
                // StopEmitting lets the particles already emitted finish instead of vanishing.
                this.trail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (this.glow != null)
            {
                this.glow.enabled = false;
            }
        }

        private void Update()
        {
            if (!this.slamming || this.glow == null || !this.glow.enabled)
            {
                return;
            }

            // The flicker swings between 0.5 and 1, so the glow's alpha swings between 0.35 and
            // 0.7 at about 4.8 cycles a second.
            float flicker = 0.75f + 0.25f * Mathf.Sin(Time.time * 30f);
            Color c = RainColor;
            c.a = 0.7f * flicker;
            this.glow.color = c;
        }
    }
}
