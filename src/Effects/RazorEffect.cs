using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using RedRisingCards.Util;

namespace RedRisingCards.Effects
{
    // Turns the character's gun into razors: the shot button swings instead of firing,
    // holding and releasing throws the real bullet as a javelin, twin razors lunge, and a
    // short blade guard after a swing catches or deflects foes' projectiles.
    public class RazorEffect : StackingEffect
    {
        // ---------------- razor weapon profiles ----------------

        internal const int StraightForm = 0;
        internal const int ScytheForm = 1;
        internal const int TwinForm = 2;
        private int formIndex;    // current profile (StraightForm|ScytheForm|TwinForm), set by Update

        // Body scale the blade sizes are authored for.
        private const float BaseBodyScale = 1.2f;

        // Damage multiplier that tags a shot as a thrown javelin.
        internal const float JavelinDamageM = 3.5004883f;

        // Extra trail size added to a thrown javelin.
        internal const float JavelinExtraSize = 0.4f;

        // Gun.attackSpeed of the stock character; the swing cooldown scales against it.
        private const float BaseAttackSpeed = 0.3f;

        // A quick tap stays an instant swing; charging only announces itself after this.
        private const float AnnounceChargeAfter = 0.10f;

        // Platform sweep (scythe only): rays across the arc, each cutting the first thin
        // platform it finds, nearest first.
        internal const float CutRadius = 0.8f;     // radius of one cut
        internal const int MaxJavelinCuts = 6;      // per javelin flight
        private const int MaxSweepCuts = 2;         // per swing
        private const float SweepAngleStep = 5f; // degrees per scan ray
        private const float SweepRadialStep = 0.2f;    // metres between depth samples per ray
        private const float SweepMinRadius = CutRadius / 2;   // nothing at all nearer the body than this

        // sprites (embedded PNGs)
        private static Sprite straightSprite, scytheSprite;

        // ---------------- twin razors: lunge ----------------

        // The lunge is driven by a patch on PlayerVelocity.FixedUpdate (RazorLungePatch ->
        // TickLunge) that overrides that frame's velocity for the lunge's ticks.
        private static bool lungeLogged, lungeWarned;

        // Forward speed, as a fraction of the lunge speed, left when the lunge ends.
        private const float LungeExitFraction = 0.18f;

        // ---------------- blade guard (swing parry) ----------------

        // After a swing the blades hold a ward across the arc for a moment; a foe's
        // projectile striking it is cut (destroyed) or deflected back along the aim.
        internal const int GuardNone = 0, GuardCut = 1, GuardDeflect = 2;
        private static bool guardWarned;           // log a guard error once, not per hit

        // ---------------- state ----------------
        private Gun gun;
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Behaviour> hiddenBehaviours = new List<Behaviour>();
        private readonly SpriteRenderer[] blades = new SpriteRenderer[2];   // the single blade, or the twin pair
        private int builtForm = -1;
        private Block block;
        private Action<GameObject, Vector3, Vector3> deflectHandler;
        private int lastSide;

        private readonly float[] sinceSwing = { 99f, 99f };   // per blade: seconds since it last swung
        private readonly float[] swingSign = { 1f, 1f };   //   direction of the sweep
        private readonly float[] swingAngle = new float[2];  //   arc centre it sweeps about
        private readonly float[] swingFlip = { 1f, 1f };   //   x-mirror it's drawn with
        private readonly HashSet<int> lungeHits = new HashSet<int>();
        private PlayerCollision collision;      // terrain mask for the no-wall-through rule
        private float lastParrySound = -1f;    // parry sound de-dupe

        // lunge
        private float lungeLeft;
        private float lungeTimeLeft;
        private Vector2 lungeDir;
        private int airUpLunges;
        private PlayerVelocity lungeVel;
        private Vector2 lungeStart;
        private int lungeTicks;
        private bool lungeSeen;
        private float lungeStartedAt;

        // guard
        private float guardUntil;
        private Vector2 guardAim;
        private float guardCone;
        private float guardReach;
        private int guardMode;

        // ---------------- skills ----------------
        private float cooldownLeft;
        private float bufferedSwing;
        private bool charging;
        private float chargeHeld;
        private bool chargeAnnounced;
        private bool remoteCharging;       // this gun's owner is holding for a javelin throw (RPCA_Charge)
        private float chargeVisual;        // 0..1 value the blade draw follows
        private float throwLock;           // the javelin is out (blade hidden)
        private float returnPop;
        private float deflectCooldown;
        private float nextGuardAt;         // earliest next blade guard
        private Coroutine resetDirRoutine;

        // ---------------- config ----------------
        private static readonly RaycastHit2D[] RayBuffer = new RaycastHit2D[32];
        private static readonly Collider2D[] OverlapBuffer = new Collider2D[64];
        private static readonly Dictionary<Collider2D, bool> ThinCache = new Dictionary<Collider2D, bool>();

        internal sealed class Form
        {
            public string Name;
            public float Reach, Arc, Cooldown, Damage, Knock, Pull;
            public bool Lunge;
            public float SpriteWidth;
            public float SwingTime, Recover;        // the blade's action and its follow-through
            public float TrailFade, TrailInnerLead, TrailInnerTail;  // the slash band's fade and inner cutoffs (fractions)
            public Color Tint;
            public bool Scythe, Twin;
            public float SpriteRatio;    // sprite width per unit of reach
            public float Windup, FollowThrough;  // the sweep's wind-up and follow-through
            public float BaseSwing, BaseRecover;
        }

        internal static readonly Form[] Forms =
        {
            // Straight razor: one blade, one slash.
            new Form { Name = "Straight razor", Reach = 3.4f,  Arc = 140f, Cooldown = 0.20f, SwingTime = 0.085f, Recover = 0.10f,
                       Damage = 1f,   Knock = 1f,   SpriteRatio = 0.87f,
                       Windup = 12f, FollowThrough = 32f,
                       TrailFade = 0.13f, TrailInnerLead = 0.38f, TrailInnerTail = 0.84f,
                       Tint = new Color(0.55f, 0.88f, 1f) },
            // Reaper scythe: the widest reach and arc, pulls foes in.
            new Form { Name = "Reaper scythe", Reach = 4.8f,  Arc = 190f,  Cooldown = 0.42f, SwingTime = 0.15f, Recover = 0.22f,
                       Damage = 1.8f, Knock = 0f,   Pull = 1500f, SpriteRatio = 1.02f,     // pull-only
                       Scythe = true,
                       Windup = 10f, FollowThrough = 38f,
                       TrailFade = 0.22f, TrailInnerLead = 0.20f, TrailInnerTail = 0.70f,
                       Tint = new Color(0.78f, 0.45f, 1f) },
            // Twin razors: alternating blades, each swing lunges.
            new Form { Name = "Twin razors", Reach = 3.4f,  Arc = 120f,  Cooldown = 0.14f, SwingTime = 0.065f, Recover = 0.07f,
                       Damage = 0.85f, Knock = 0.6f,  Lunge = true, SpriteRatio = 0.87f,
                       Twin = true,
                       Windup = 10f, FollowThrough = 26f,
                       TrailFade = 0.10f, TrailInnerLead = 0.42f, TrailInnerTail = 0.86f,
                       Tint = new Color(0.88f, 0.94f, 1f) },
        };

        // Applies the config values to the profiles and fits each swing into its cooldown.
        internal static void ApplyConfig()
        {
            Form straight = Forms[StraightForm];
            straight.Reach = Mathf.Clamp(Plugin.RazorReach.Value, 0.5f, 12f);
            straight.Arc = Mathf.Clamp(Plugin.RazorArc.Value, 10f, 340f);
            straight.Cooldown = Mathf.Clamp(Plugin.RazorCooldown.Value, 0.05f, 3f);
            Form scythe = Forms[ScytheForm];
            scythe.Reach = Mathf.Clamp(Plugin.ScytheReach.Value, 0.5f, 12f);
            scythe.Arc = Mathf.Clamp(Plugin.ScytheArc.Value, 10f, 340f);
            scythe.Cooldown = Mathf.Clamp(Plugin.ScytheCooldown.Value, 0.05f, 3f);
            scythe.Damage = Mathf.Max(0f, Plugin.ScytheDamage.Value);
            scythe.Pull = Mathf.Max(0f, Plugin.ScythePull.Value);
            Form twin = Forms[TwinForm];
            twin.Reach = Mathf.Clamp(Plugin.TwinReach.Value, 0.5f, 12f);
            twin.Arc = Mathf.Clamp(Plugin.TwinArc.Value, 10f, 340f);
            twin.Cooldown = Mathf.Clamp(Plugin.TwinCooldown.Value, 0.05f, 3f);
            twin.Damage = Mathf.Max(0f, Plugin.TwinDamage.Value);
            foreach (Form form in Forms)
            {
                form.SpriteWidth = form.Reach * form.SpriteRatio;
                // The authored timings are captured only on the first call. Later calls rescale
                // from those base values, so repeated ApplyConfig calls never compound the shrink.
                if (form.BaseSwing <= 0f)
                {
                    form.BaseSwing = form.SwingTime;
                    form.BaseRecover = form.Recover;
                }

                const float floor = 0.95f;        // of the cooldown, always
                // Each swing plus its recovery is squeezed to fit within 95% of the cooldown,
                // never stretched. Example: straight razor 0.085 + 0.10 = 0.185 s against a 0.20 s
                // cooldown gives squeeze = min(1, 0.19 / 0.185) = 1, so it is unchanged. At a 0.10 s
                // cooldown, squeeze = 0.095 / 0.185 ≈ 0.51, and the swing becomes ≈ 0.044 s.
                float squeeze = Mathf.Min(1f, form.Cooldown * floor / Mathf.Max(0.01f, form.BaseSwing + form.BaseRecover));
                form.SwingTime = form.BaseSwing * squeeze;
                form.Recover = form.BaseRecover * squeeze;
            }
        }

        // The sweep's curve: 0 at the arc's start, 1 at its end (cubic ease-out).
        internal static float SwingCurve(float u)
        {
            u = Mathf.Clamp01(u);
            float r = 1f - u;
            return 1f - r * r * r;
        }

        // Inverse of SwingCurve: the time fraction at which the sweep reached a progress.
        internal static float SwingCurveInverse(float progress)
        {
            // Solves 1 - (1 - u)^3 = progress for u. Example: progress 0.875 gives 1 - 0.125^(1/3)
            // = 0.5, halfway through the swing time.
            return 1f - Mathf.Pow(1f - Mathf.Clamp01(progress), 1f / 3f);
        }

        // One sweep's angle range in local degrees, wind-up and follow-through included.
        internal static void SweepRange(Form form, float sign, out float from, out float to)
        {
            float half = form.Arc * 0.5f;
            // The sweep starts past one edge of the arc by the wind-up and ends past the other
            // edge by the follow-through. Example: straight razor, sign +1: from = 70 + 12 = 82°,
            // to = -(70 + 32) = -102°.
            from = sign * (half + form.Windup);
            to = -sign * (half + form.FollowThrough);
        }

        // Which tool the character currently carries: straight by default, scythe or twin
        // razors when their form component is present.
        internal int FormIndex
        {
            get
            {
                // Twin is tested before scythe, so a character carrying both form components uses
                // the twin razors.
                if (GetComponent<TwinRazorsForm>() != null) return TwinForm;
                if (GetComponent<ReaperScytheForm>() != null) return ScytheForm;
                return StraightForm;
            }
        }

        /// <summary>
        /// The clamp keeps a stale or out-of-range index from indexing past the profile table.
        /// </summary>
        internal Form CurrentForm => Forms[Mathf.Clamp(formIndex, 0, Forms.Length - 1)];

        internal static bool IsJavelin(float damageM)
        {
            // An exact float comparison is the whole tag. The javelin multiplier is chosen as an
            // unusual value so an ordinary shot's damage multiplier never equals it by chance.
            return damageM == JavelinDamageM;
        }

        internal static float JavelinSpeed => Mathf.Clamp(Plugin.RazorJavelinSpeed.Value, 0.2f, 6f);

        internal static float JavelinGravity => Mathf.Clamp(Plugin.RazorJavelinGravity.Value, 0f, 2f);

        internal bool AimingThrow => charging && chargeHeld >= AnnounceChargeAfter && throwLock <= 0f;

        protected override void Awake()
        {
            base.Awake();
            block = data != null ? data.block : null;
            collision = GetComponent<PlayerCollision>();
            deflectHandler = OnBlockedProjectile;
        }

        private void Start()
        {
            if (block != null) block.BlockProjectileAction += deflectHandler;
            ApplyConfig();
            formIndex = FormIndex;
            // Update rebinds whenever weaponHandler.gun changes, so a gun assigned later is still
            // picked up.
            BindGun();      // may arrive before the weapon is assigned
        }

        private void OnDisable()
        {
            charging = false;
            remoteCharging = false;
            CloseGuard();
            EndLunge();
            // A card removed while a forced shot is pending must not leave the
            // gun with a frozen forced direction.
            if (resetDirRoutine != null)
            {
                resetDirRoutine = null;
                if (gun != null && ForceShootDirField != null) ForceShootDirField.SetValue(gun, Vector3.zero);
            }
        }

        private void OnDestroy()
        {
            if (block != null) block.BlockProjectileAction -= deflectHandler;
            CloseGuard();
            EndLunge();
            UnbindGun();
        }

        private void Update()
        {
            if (data == null) return;
            // Track the tool the character carries now.
            formIndex = FormIndex;

            if (data.weaponHandler != null && data.weaponHandler.gun != gun)
                BindGun();
            if (gun == null) return;
            if (builtForm != formIndex)
                BuildBlades();

            float dt = TimeHandler.deltaTime;
            sinceSwing[0] += dt; sinceSwing[1] += dt;
            cooldownLeft -= dt;

            deflectCooldown -= dt;
            if (throwLock > 0f) { throwLock -= dt; if (throwLock <= 0f) returnPop = 1f; }
            returnPop = Mathf.MoveTowards(returnPop, 0f, dt * 5f);
            bool local = Players.IsLocal(data);

            if (local)
            {
                // Landing or grabbing a wall refills the airborne upward-lunge allowance.
                if (data.isGrounded || data.isWallGrab) airUpLunges = 0;
            }
            if (local) TickInput(dt);
            // A guard's ward lapses on its own.
            if (guardMode != GuardNone && Time.time >= guardUntil) CloseGuard();
            // A lunge that RazorLungePatch never ticked will never end by itself: stop it
            // so the hero never hangs in flight.
            if (lungeVel != null && !lungeSeen && Time.time - lungeStartedAt > 0.5f)
            {
                if (!lungeWarned)
                {
                    lungeWarned = true;
                    Plugin.Log?.LogWarning(
                        "Twin Razors lunge started but PlayerVelocity.FixedUpdate never ticked it: RazorLungePatch is not running."
                    );
                }
                EndLunge();
            }

            if (local)
            {
                // The visual stays at 0 through the announce delay and then climbs to 1 at full
                // charge. Example: announce at 0.10 s and charge time 0.6 s; at 0.35 s held the
                // visual is (0.35 - 0.10) / 0.5 = 0.5.
                chargeVisual = charging
                    ? Mathf.Clamp01((chargeHeld - AnnounceChargeAfter) / Mathf.Max(0.05f, ChargeTime - AnnounceChargeAfter))
                    : 0f;
            }
            else
            {
                // Seen from another player's machine: follow the owner's announced charge.
                chargeVisual = Mathf.MoveTowards(chargeVisual, remoteCharging ? 1f : 0f, dt / Mathf.Max(0.05f, ChargeTime));
            }
        }

        /// <summary>
        /// Never shorter than the announce delay, so a javelin always needs a hold that has already
        /// been announced.
        /// </summary>
        private static float ChargeTime => Mathf.Max(AnnounceChargeAfter, Plugin.RazorChargeTime.Value);

        private void TickInput(float dt)
        {
            var input = data.input;
            if (input == null) return;

            // An interrupted channel never becomes a javelin.
            if (!(data.isPlaying && !data.dead && !data.isStunned && !data.isSilenced && !input.stunnedInput && IsSimulated()))
            {
                StopCharging();
                bufferedSwing = 0f;
                return;
            }

            // The weapon's trigger. A press during the cooldown is buffered for 0.12 s.
            bool fire = input.shootWasPressed;
            // A press swings at once (or buffers) and also starts a possible charge. Holding past
            // the charge time then throws the javelin on release, in addition to that swing.
            if (fire && throwLock <= 0f)
            {
                bool ready = cooldownLeft <= 0f;
                if (ready) OwnerSwing(Aim());
                else bufferedSwing = 0.12f;
                charging = true;
                chargeHeld = 0f;
                chargeAnnounced = false;
            }
            else if (bufferedSwing > 0f)
            {
                bufferedSwing -= dt;
                bool ready = cooldownLeft <= 0f;
                if (ready && throwLock <= 0f)
                {
                    bufferedSwing = 0f;
                    OwnerSwing(Aim());
                }
            }

            if (!charging) return;

            if (throwLock > 0f) { StopCharging(); return; }     // the javelin is out; no charge

            if (input.shootIsPressed)
            {
                chargeHeld += dt;
                if (!chargeAnnounced && chargeHeld >= AnnounceChargeAfter)
                {
                    chargeAnnounced = true;
                    if (Players.Networked)
                        NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Charge), player.playerID, true);
                }
                return;
            }

            // Release decides the throw. A release before the full charge time is only the swing
            // that was already made.
            bool full = chargeHeld >= ChargeTime;
            StopCharging();

            if (full) OwnerThrow(Aim());
        }

        private void StopCharging()
        {
            // An "off" is sent only if an "on" went out, keeping remote charge state paired.
            if (chargeAnnounced && Players.Networked)
                NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Charge), player.playerID, false);
            charging = false;
            chargeHeld = 0f;
            chargeAnnounced = false;
        }

        // Movement-locked states (dead players keep `simulated` true).
        private bool IsSimulated()
        {
            var pv = data.playerVel;
            if (pv == null) return false;
            // When the field cannot be found by reflection, the player is treated as simulated
            // rather than locked.
            return SimulatedField == null || (bool)SimulatedField.GetValue(pv);
        }

        // Player aim direction, falling back to gun/body/right.
        private Vector2 Aim()
        {
            Vector2 aim = Vector2.zero;
            if (data.input != null)
            {
                aim = data.input.aimDirection;
                if (aim.sqrMagnitude < 0.01f) aim = data.input.lastAimDirection;
            }
            if (aim.sqrMagnitude < 0.01f) aim = AimVisual();
            return aim.normalized;
        }

        // Aim source for the visual from gun data/body/right.
        private Vector2 AimVisual()
        {
            Vector2 aim = (gun != null && gun.shootPosition != null) ? (Vector2)gun.shootPosition.forward : Vector2.zero;
            if (aim.sqrMagnitude < 0.01f && data != null) aim = data.aimDirection;
            if (aim.sqrMagnitude < 0.01f) aim = Vector2.right;
            return aim.normalized;
        }

        // The weapon's cooldown from the character's own rate.
        private float SwingCooldown(Form form)
        {
            // A slower stock attack speed lengthens the cooldown, bounded to 0.4–2.5 times.
            // Example: attackSpeed 0.6 with multiplier 1 gives rate 2.0, so the straight razor's
            // 0.20 s cooldown becomes 0.40 s.
            float rate = Mathf.Clamp(gun.attackSpeed / BaseAttackSpeed, 0.4f, 2.5f);
            float multi = Mathf.Max(0.25f, gun.attackSpeedMultiplier);
            return form.Cooldown * rate / multi;
        }

        // ---------------- owner-side: a swing ----------------

        private void OwnerSwing(Vector2 aim)
        {
            Form form = CurrentForm;
            cooldownLeft = SwingCooldown(form);
            // The scythe always uses side 0. Other forms alternate sides 0 and 1 each swing.
            int side = form.Scythe ? 0 : 1 - lastSide;

            bool hit = ApplyHits(form, aim, out Vector2 hitPoint);
            bool lunged = form.Lunge && StartLunge(aim);
            // The scythe's sweep cuts thin platforms in its arc.
            if (form.Scythe && Plugin.RazorCutPlatforms.Value) SweepCuts(form, aim);
            // The blade guard after the swing: twins deflect (if enabled), others cut.
            int guard = !Plugin.RazorBladeGuard.Value ? GuardNone
                      : (form.Twin && Plugin.TwinDeflects.Value) ? GuardDeflect : GuardCut;
            if (guard != GuardNone)
            {
                // The guard cooldown is only reset when a guard actually opens, so swings during
                // the cooldown open no ward and do not extend it.
                if (Time.time < nextGuardAt) guard = GuardNone;
                else nextGuardAt = Time.time + Mathf.Max(0f, Plugin.RazorGuardCooldown.Value);
            }
            float guardTime = Mathf.Clamp(Plugin.RazorGuardTime.Value, 0f, 1f);
            float guardCone = Mathf.Clamp(Plugin.RazorGuardCone.Value, 5f, 180f);
            float guardReach = Reach(form) + 0.35f;

            PlaySwing(aim, side, hit, hitPoint, guard, guardTime, guardCone, guardReach, lunged);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Swing), player.playerID,
                    aim.x, aim.y, side, hit, hitPoint.x, hitPoint.y,
                    guard, guardTime, guardCone, guardReach, lunged);
        }

        // Every enemy player inside the reach and cone takes the hit and the recoil.
        private bool ApplyHits(Form form, Vector2 aim, out Vector2 hitPoint, bool allowAmbush = true)
        {
            hitPoint = Vector2.zero;
            if (PlayerManager.instance == null) return false;

            Vector2 origin = transform.position;
            float reach = Reach(form);
            float halfArc = form.Arc * 0.5f;
            bool hit = false;

            var scarred = GetComponent<PeerlessScarredEffect>();
            float rage = RageKnightEffect.DamageMultiplier(player);

            // An armed ambush multiplies the hit on every foe this swing connects with.
            bool ambush = allowAmbush && HowlerAmbushEffect.Ready(player);

            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == player || other.data == null || other.data.dead)
                    continue;
                if (other.teamID == player.teamID) continue;

                Vector2 toOther = (Vector2)other.transform.position - origin;
                float dist = toOther.magnitude;
                float radius = Players.Radius(other);
                // Reach is measured to the near edge of the target's body, not to its centre.
                if (dist - radius > reach) continue;    // closest point of the body out of reach
                if (dist > 0.01f)
                {
                    // Widens the cone by the body's angular half-width. Example: radius 0.5 at
                    // distance 1 gives asin(0.5) = 30°, so the straight razor's 70° half-arc
                    // accepts up to 100°.
                    float angularRadius = Mathf.Asin(Mathf.Clamp01(radius / dist)) * Mathf.Rad2Deg;
                    if (Vector2.Angle(aim, toOther) > halfArc + angularRadius) continue;
                }

                // Occluded by a wall between attacker and target: no hit.
                if (TerrainBetween(origin, other.transform.position)) continue;

                Vector2 dir = dist > 0.01f ? toOther / dist : aim;
                // The hitmark point comes from the first target hit only.
                if (!hit) hitPoint = PointOnArc(origin, aim, toOther, form.Arc * 0.5f, radius, reach);
                hit = true;
                var otherHealth = other.data.healthHandler;
                if (otherHealth == null) continue;
                // A blocking foe still counts as hit for the swing's visuals but takes no damage
                // or force.
                if (other.data.block != null && other.data.block.IsBlocking()) continue;

                float dmg = Mathf.Max(0f, Plugin.RazorDamage.Value) * form.Damage * gun.damage * gun.bulletDamageMultiplier * rage;
                if (scarred != null && scarred.Armed)
                {
                    dmg *= scarred.Multiplier;
                    // The armed empowerment is consumed on the first foe it multiplies. Later foes
                    // in the same swing check Armed again.
                    scarred.ConsumeAndBroadcast();
                    PeerlessScarredEffect.OnEmpoweredHit(player, other);
                }
                if (ambush)
                {
                    dmg *= HowlerAmbushEffect.MultiplierFor(player);
                    HowlerAmbushEffect.OnAmbushHit(player, other, other.transform.position);
                }
                ReapingStrokeEffect.TryReap(player, other, ref dmg);
                otherHealth.CallTakeDamage(dir * dmg, other.transform.position, null, player, true);
                // The scythe pulls foes toward the attacker with a lift of 35% of the pull. Other
                // forms push them away along the hit direction.
                Vector2 recoil = form.Pull > 0f
                    ? -dir * form.Pull + Vector2.up * (form.Pull * 0.35f)
                    : dir * Plugin.RazorKnockback.Value * form.Knock * Mathf.Max(0f, gun.knockback);
                // Impulses of magnitude 1 or less are skipped, which covers a zero pull or
                // knockback.
                if (recoil.sqrMagnitude > 1f)
                    otherHealth.CallTakeForce(recoil, ForceMode2D.Impulse, false, false, 0.25f);
            }

            if (hit) GamefeelManager.GameFeel(aim * 0.45f);
            return hit;
        }

        // The edge point for the hitmark: the target's bearing from the slash origin,
        // clamped to the arc, at the target's distance clamped to the reach.
        private static Vector2 PointOnArc(Vector2 origin, Vector2 aim, Vector2 toTarget, float halfArc, float targetRadius, float reach)
        {
            float dist = toTarget.magnitude;
            if (dist < 0.01f) return origin + aim * Mathf.Min(0.5f, reach);
            float signed = Mathf.Clamp(Vector2.SignedAngle(aim, toTarget), -halfArc, halfArc); // keeps side
            Vector2 rayDir = Rotate(aim, signed);
            // Lands the mark slightly inside the target's body, never nearer than min(0.6, reach)
            // and never beyond reach.
            float d = Mathf.Clamp(dist - targetRadius * 0.4f, Mathf.Min(0.6f, reach), reach);
            return origin + rayDir * d;
        }

        // Occlusion mask: the player's own collision mask. Fallback: every layer but Ignore Raycast.
        private int TerrainMask => collision != null ? (int)collision.mask : ~4;

        private bool IsTerrain(Collider2D col)
        {
            if (col == null || col.isTrigger) return false;
            // The attacker's own colliders never count as occluding terrain.
            if (col.transform.root == transform.root) return false;
            if (col.GetComponentInParent<Player>() != null) return false;   // dead bodies are still players
            return true;
        }

        private bool TerrainBetween(Vector2 a, Vector2 b)
        {
            int n = Physics2D.LinecastNonAlloc(a, b, RayBuffer, TerrainMask);
            for (int i = 0; i < n; i++)
                if (IsTerrain(RayBuffer[i].collider)) return true;
            return false;
        }

        // Nearest qualifying terrain, projectiles excluded.
        private bool FirstTerrainHit(Vector2 a, Vector2 b, out float distance)
        {
            distance = 0f;
            bool hit = false;
            int n = Physics2D.LinecastNonAlloc(a, b, RayBuffer, TerrainMask);
            for (int i = 0; i < n; i++)
            {
                var h = RayBuffer[i];
                if (!IsTerrain(h.collider) || h.collider.GetComponentInParent<ProjectileHit>() != null) continue;
                if (!hit || h.distance < distance) { distance = h.distance; hit = true; }
            }
            return hit;
        }

        // ---------------- lunge ----------------

        private static float LungeSpeed => Mathf.Max(1f, Plugin.RazorLungeSpeed.Value);
        private static float LungeDistance => Mathf.Max(0f, Plugin.RazorLungeDistance.Value);

        private bool StartLunge(Vector2 aim)
        {
            PlayerVelocity pv = data.playerVel;
            if (pv == null || VelocityField == null) return false;

            float dist = LungeDistance;
            if (dist <= 0.01f || aim.sqrMagnitude < 0.0001f) return false;

            Vector2 dir = aim.normalized;
            // Vertical adjustments below can zero the direction; the 0.09 check afterwards rejects
            // what is left when that happens.
            if (data.isGrounded)
            {
                // On the ground: never angle below flat.
                if (dir.y < 0f) dir.y = 0f;
            }
            else if (dir.y > 0.05f)
            {
                // In the air: a limited number of upward lunges per airborne stretch
                // (reset on landing).
                if (airUpLunges >= Mathf.Max(0, Plugin.RazorAirUpLunges.Value))
                    dir.y = 0f;
                else
                    airUpLunges++;
            }
            // A length below 0.3 means the aim was nearly straight down and was flattened to
            // almost nothing.
            if (dir.sqrMagnitude < 0.09f) return false;     // straight down: no lunge at all
            dir.Normalize();

            if (lungeVel != null && lungeVel != pv) EndLunge();
            lungeDir = dir;
            lungeLeft = dist;
            // Hard time cap: 60% slack over the ideal flight time plus 0.04 s. A lunge blocked by
            // a wall ends by time even if its distance is never used up.
            lungeTimeLeft = (dist / LungeSpeed) * 1.6f + 0.04f;   // a jam can never leave the velocity forced
            lungeVel = pv;
            lungeStart = transform.position;
            lungeTicks = 0;
            lungeSeen = false;
            lungeStartedAt = Time.time;
            lungeHits.Clear();
            // Registering here is what lets the FixedUpdate patch find the lunge for this velocity
            // component.
            Lunging[pv] = this;
            VelocityField.SetValue(pv, dir * LungeSpeed);
            return true;
        }

        internal bool IsLunging => lungeLeft > 0f && lungeVel != null;

        // Called by the patch: drive this frame's velocity before the physics step reads it.
        internal void TickLunge(PlayerVelocity pv)
        {
            if (pv == null || pv != lungeVel || VelocityField == null)
            {
                EndLunge();
                return;
            }
            lungeSeen = true;

            float speed = LungeSpeed;
            float h = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            bool alive = data != null && !data.dead && data.isPlaying && !data.isStunned && IsSimulated();
            // When the distance is used up, time runs out, or the character is dead, stunned or
            // locked, forward speed is trimmed to 18% of lunge speed so the dash does not carry on
            // at full speed.
            if (lungeLeft <= 0.001f || lungeTimeLeft <= 0f || !alive)
            {
                // Done: cap the forward speed, then hand back to the stock controller.
                Vector2 v = (Vector2)VelocityField.GetValue(pv);
                float fwd = Vector2.Dot(v, lungeDir);
                float exit = speed * LungeExitFraction;
                if (fwd > exit)
                    VelocityField.SetValue(pv, v - lungeDir * (fwd - exit));
                EndLunge();
                return;
            }

            if (h <= 0f) return;    // a frozen frame: no motion owed this tick

            // Never travel past the remaining distance in one tick.
            float step = speed * h;
            // Slows the last tick so the total travel equals LungeDistance exactly.
            float vel = step > lungeLeft ? lungeLeft / h : speed;
            VelocityField.SetValue(pv, lungeDir * vel);

            // Contact along this tick's segment.
            Vector2 fromPos = transform.position;
            LungeContact(fromPos, fromPos + lungeDir * (vel * h));

            lungeLeft -= vel * h;
            lungeTimeLeft -= h;
            lungeTicks++;
        }

        // One hit per foe per lunge (lungeHits clears when the lunge begins).
        private void LungeContact(Vector2 a, Vector2 b)
        {
            float dmg = Mathf.Max(0f, Plugin.RazorLungeDamage.Value);
            if (dmg <= 0f || PlayerManager.instance == null || gun == null) return;

            float reach = Players.Radius(player);
            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == player || other.data == null || other.data.dead) continue;
                if (other.teamID == player.teamID) continue;
                if (lungeHits.Contains(other.playerID)) continue;

                Vector2 p = other.transform.position;
                Vector2 seg = b - a;
                float t = seg.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector2.Dot(p - a, seg) / seg.sqrMagnitude) : 0f;
                Vector2 closest = a + seg * t;
                // Contact uses the segment swept this tick, so a fast lunge cannot pass through a
                // foe between ticks.
                if ((p - closest).magnitude > reach + Players.Radius(other) + 0.3f) continue;
                if (TerrainBetween(closest, p)) continue;

                // The foe is marked as hit before the health and block checks, so a blocked
                // contact still uses up that foe's one lunge hit.
                lungeHits.Add(other.playerID);
                var h = other.data.healthHandler;
                if (h == null) continue;
                if (other.data.block != null && other.data.block.IsBlocking()) continue;

                float d = Mathf.Max(0f, Plugin.RazorDamage.Value) * dmg * gun.damage * gun.bulletDamageMultiplier * RageKnightEffect.DamageMultiplier(player);
                h.CallTakeDamage(lungeDir * d, p, null, player, true);
                h.CallTakeForce(lungeDir * Plugin.RazorKnockback.Value * 0.5f, ForceMode2D.Impulse, false, false, 0.2f);
                Vector2 at = Vector2.Lerp(closest, p, 0.5f);           // where the edge met the body
                LungeHitFx(at);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_LungeHit), player.playerID, at.x, at.y);
            }
        }

        private void LungeHitFx(Vector2 at)
        {
            if (GhostCloakEffect.IsHiddenHere(player)) return;
            RazorFx.Flash(at, 1.4f * BodyScale(), Color.white, 0f);
            GamefeelManager.GameFeel(lungeDir * 0.4f);
        }

        // Close the lunge however it ends; a forced velocity must never outlive the
        // character that forced it.
        private void EndLunge()
        {
            if (lungeVel != null && lungeTicks > 0 && !lungeLogged)
            {
                lungeLogged = true;
                float moved = ((Vector2)transform.position - lungeStart).magnitude;
                Plugin.Log?.LogInfo(
                    $"Twin Razors lunge OK (RazorLungePatch on PlayerVelocity.FixedUpdate is running): moved {moved:0.00} units in {lungeTicks} physics ticks (target {LungeDistance:0.##} at {LungeSpeed:0} u/s)."
                );
            }
            lungeLeft = 0f;
            lungeTimeLeft = 0f;
            // Removes the registry entry only if it still belongs to this effect.
            if (lungeVel != null && Lunging.TryGetValue(lungeVel, out var owner) && owner == this)
                Lunging.Remove(lungeVel);
            lungeVel = null;
        }

        // ---------------- platform cut: sweep (reaper scythe only) ----------------

        // Rays every SweepAngleStep degrees across the arc, each sampled from the reach
        // inward; the first thin platform a ray reaches with no thick terrain in between is
        // recorded per piece, and at most MaxSweepCuts pieces are cut, farthest first.
        private void SweepCuts(Form form, Vector2 aim)
        {
            if (aim.sqrMagnitude < 0.0001f) return;
            // The thinness cache is valid only within one sweep, since terrain changes after every
            // cut. It is cleared on entry and again in finally.
            ThinCache.Clear();
            try
            {
                Vector2 origin = transform.position;
                float reach = Reach(form);
                int mask = TerrainMask;
                // the common no-platforms-in-reach case costs one overlap, no rays
                bool any = false;
                int n = Physics2D.OverlapCircleNonAlloc(origin, reach, OverlapBuffer, mask);
                for (int i = 0; i < n && !any; i++)
                    if (IsTerrain(OverlapBuffer[i]) && IsThinCached(OverlapBuffer[i])) any = true;
                if (!any) return;

                var best = new Dictionary<Transform, Vector3>();    // piece -> best point and score
                float baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
                int steps = Mathf.Max(1, Mathf.CeilToInt(form.Arc / SweepAngleStep));
                for (int i = 0; i <= steps; i++)
                {
                    float off = -form.Arc * 0.5f + form.Arc * i / steps;
                    float rad = (baseDeg + off) * Mathf.Deg2Rad;
                    Vector2 dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));

                    // Samples from the reach inward. The first thin hit on a ray is the farthest
                    // one that ray sees without thick terrain in the way.
                    for (float r = reach; r >= SweepMinRadius; r -= SweepRadialStep)
                    {
                        Vector2 p = origin + dir * r;
                        Collider2D col = ThinPieceAt(p, mask);
                        if (col == null) continue;                          // air here: the ray keeps sampling
                        if (ThickTerrainBetween(origin, p, mask)) continue; // blocked at this depth: try nearer
                        Transform piece = RedRisingCards.Terrain.CarveUtil.PieceOf(col);
                        // The distance term dominates (×1000), and nearness to the arc centre only
                        // breaks ties. Example: r = 4.0 at 30° off scores 3970, beating r = 3.8 at
                        // 0° (3800).
                        float score = r * 1000f - Mathf.Abs(off);
                        // Keeps one point per platform piece, so a single platform never takes
                        // more than one cut per swing.
                        if (piece != null && (!best.TryGetValue(piece, out Vector3 b) || score > b.z))
                            best[piece] = new Vector3(p.x, p.y, score);
                        break;  // this ray has found its platform
                    }
                }

                if (best.Count == 0) return;
                var cuts = new List<Vector3>(best.Values);
                cuts.Sort((a, b) => b.z.CompareTo(a.z));     // farthest reach first
                for (int k = 0; k < cuts.Count && k < MaxSweepCuts; k++)
                    OwnerCut(new Vector2(cuts[k].x, cuts[k].y));
            }
            catch (Exception e) { Plugin.Log?.LogWarning($"Razor sweep cut failed: {e.Message}"); }
            finally { ThinCache.Clear(); }
        }
        private static bool IsThinCached(Collider2D c)
        {
            if (c == null) return false;
            if (ThinCache.TryGetValue(c, out bool thin)) return thin;
            thin = RedRisingCards.Terrain.CarveUtil.IsThin(c);
            ThinCache[c] = thin;
            return thin;
        }

        // The first thin terrain collider overlapping a sample point.
        private Collider2D ThinPieceAt(Vector2 p, int mask)
        {
            int n = Physics2D.OverlapPointNonAlloc(p, OverlapBuffer, mask);
            for (int i = 0; i < n; i++)
            {
                Collider2D col = OverlapBuffer[i];
                if (IsTerrain(col) && IsThinCached(col)) return col;
            }
            return null;
        }

        // Any thick terrain on the segment a->b.
        private bool ThickTerrainBetween(Vector2 a, Vector2 b, int mask)
        {
            int n = Physics2D.LinecastNonAlloc(a, b, RayBuffer, mask);
            for (int i = 0; i < n; i++)
            {
                Collider2D col = RayBuffer[i].collider;
                if (IsTerrain(col) && !IsThinCached(col)) return true;
            }
            return false;
        }

        // ---------------- cut ----------------

        // One cut, done locally and broadcast to everyone else.
        internal static int OwnerCut(Vector2 center)
        {
            int cut = LocalCut(center.x, center.y, CutRadius, RedRisingCards.Terrain.CarveUtil.ThinThickness);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Cut), center.x, center.y, CutRadius, RedRisingCards.Terrain.CarveUtil.ThinThickness);
            return cut;
        }

        [UnboundRPC] public static void RPCA_Cut(float x, float y, float radius, float maxThickness)
            => LocalCut(x, y, radius, maxThickness);

        private static int LocalCut(float x, float y, float radius, float maxThickness)
        {
            Vector2 center = new Vector2(x, y);
            int carved = RedRisingCards.Terrain.CarveUtil.Circle(
                center, radius, RedRisingCards.Terrain.CarveFilter.ThinOnly, maxThickness);   // thin walls only
            if (carved > 0)
            {
                try
                {
                    RazorFx.Flash(center, radius * 1.6f, new Color(1f, 0.85f, 0.55f, 1f), 0f);
                }
                catch { }
            }
            return carved;
        }

        // How deep solid ground runs from an entry point along a direction, capped at 3.
        internal static float CrossingDepth(Vector2 entry, Vector2 dir, int mask, Transform ignoreRoot)
        {
            const float step = 0.05f;
            float depth = step;
            // Starts one step in and stops at the first empty sample, so the result falls in
            // [0.05, 3] in steps of 0.05.
            for (; depth < 3f; depth += step)
            {
                Vector2 p = entry + dir * depth;
                if (!SolidAt(p, mask, ignoreRoot)) break;
            }
            return depth;
        }

        // Whether any non-trigger collider other than players, projectiles and the ignored
        // root occupies this point.
        private static bool SolidAt(Vector2 p, int mask, Transform ignoreRoot)
        {
            int n = Physics2D.OverlapPointNonAlloc(p, OverlapBuffer, mask);
            for (int i = 0; i < n; i++)
            {
                Collider2D c = OverlapBuffer[i];
                if (c == null || c.isTrigger) continue;
                if (ignoreRoot != null && c.transform.root == ignoreRoot) continue;
                if (c.GetComponentInParent<Player>() != null) continue;         // players and dead bodies
                if (c.GetComponentInParent<ProjectileHit>() != null) continue;  // projectiles are never ground
                return true;
            }
            return false;
        }

        // ---------------- throw and block deflect ----------------

        private void OwnerThrow(Vector2 aim)
        {
            // The blade is hidden for the throw-recover time. The javelin spawn hook sets this
            // again, so whichever is larger wins.
            throwLock = Mathf.Max(throwLock, Plugin.RazorThrowRecover.Value);

            // The javelin is the gun's own shot, tagged by its damage multiplier.
            FireForced(aim, JavelinDamageM);
        }

        private void OnBlockedProjectile(GameObject projectile, Vector3 forward, Vector3 hitPos)
        {
            // Effects show on every machine. Only the local owner fires the return shot, limited
            // by the deflect cooldown.
            if (gun == null || data == null || data.dead || throwLock > 0f) return;
            sinceSwing[0] = 0f;     // the block reads as a struck blade
            ParryFx(hitPos, true);
            if (!Players.IsLocal(data) || deflectCooldown > 0f) return;
            deflectCooldown = Plugin.RazorDeflectCooldown.Value;
            Vector2 dir = Aim();
            if (dir.sqrMagnitude < 0.01f) dir = -(Vector2)forward;          // fall back to the incoming line
            FireForced(dir.normalized, Mathf.Clamp(Plugin.RazorDeflectDamage.Value, 0.05f, 1f));
        }

        // Rate-limited sound; the flash plays on every hit. `deflect` picks a deflect or a cut.
        private void ParryFx(Vector2 at, bool deflect)
        {
            if (Time.time - lastParrySound > 0.06f)
            {
                lastParrySound = Time.time;
                Sfx.Play("parry", deflect ? 0.9f : 0.7f,
                    deflect ? UnityEngine.Random.Range(0.95f, 1.08f) : UnityEngine.Random.Range(1.15f, 1.3f));
            }
            if (!GhostCloakEffect.IsHiddenHere(player))
                RazorFx.Flash(at, deflect ? 1.2f : 0.95f,
                    deflect ? new Color(0.75f, 0.95f, 1f, 1f) : new Color(1f, 1f, 1f, 0.9f), 0f);
        }

        // Fires the gun in an exact direction through its forceShootDir field, reset after
        // the burst has left.
        private void FireForced(Vector2 dir, float damageM)
        {
            if (gun == null || ForceShootDirField == null) return;
            Vector3 forced = new Vector3(dir.x, dir.y, 0f).normalized;
            if (forced.sqrMagnitude < 0.01f) return;

            ForceShootDirField.SetValue(gun, forced);
            gun.Attack(0f, true, damageM, 1f, false);

            if (resetDirRoutine != null) StopCoroutine(resetDirRoutine);
            // The forced direction must outlast the entire burst. Example: 3 bursts 0.1 s apart is
            // 0.2 s, plus 0.10 s margin, giving 0.3 s before the reset.
            float span = Mathf.Max(0, gun.bursts - 1) * Mathf.Max(0f, gun.timeBetweenBullets);
            resetDirRoutine = StartCoroutine(ResetShootDir(gun, forced, span + 0.10f));
        }

        private static IEnumerator ResetShootDir(Gun g, Vector3 set, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Resets only if the field still holds the direction set here. A newer forced shot
            // that has since replaced it is left alone.
            if (g != null && (Vector3)ForceShootDirField.GetValue(g) == set)
                ForceShootDirField.SetValue(g, Vector3.zero);
        }

        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        private static readonly FieldInfo SimulatedField = AccessTools.Field(typeof(PlayerVelocity), "simulated");
        private static readonly FieldInfo ForceShootDirField = AccessTools.Field(typeof(Gun), "forceShootDir");

        // Shapes a freshly spawned javelin bullet: speed, gravity, trail size, damage and
        // the blade visual; the owner's javelin may also cut platforms.
        internal void OnJavelinSpawned(GameObject bullet)
        {
            throwLock = Mathf.Max(throwLock, Plugin.RazorThrowRecover.Value);
            remoteCharging = false;
            chargeVisual = 0f;

            MoveTransform move = bullet.GetComponent<MoveTransform>();
            if (move != null)
            {
                Vector3 world = move.worldForce;
                if (move.velocity.sqrMagnitude > 0.01f)
                    move.velocity = (move.velocity - world) * JavelinSpeed + world * JavelinGravity;

                move.localForce *= JavelinSpeed;
                move.worldForce = world * JavelinGravity;
                move.gravity *= JavelinGravity;
            }
            RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
            if (trail != null) trail.extraSize += JavelinExtraSize * Mathf.Min(BodyScale(), 1.5f);
            ProjectileHit javelinHit = bullet.GetComponent<ProjectileHit>();
            if (javelinHit != null)
                javelinHit.damage *= Mathf.Max(0f, Plugin.RazorJavelinDamage.Value) / JavelinDamageM;

            var form = CurrentForm;
            RazorJavelin jav = bullet.GetComponent<RazorJavelin>() ?? bullet.AddComponent<RazorJavelin>();
            jav.Init(form.Scythe ? ScytheSprite : StraightSprite, form.SpriteWidth * BodyScale(), form.Scythe, form.Scythe ? FxSpec.RazorScythePivotX : FxSpec.RazorStraightPivotX, form.Scythe ? FxSpec.RazorScythePivotY : FxSpec.RazorStraightPivotY);

            if (Plugin.RazorCutPlatforms.Value)
            {
                var view = bullet.GetComponent<PhotonView>();
                // Only the machine that owns the bullet enables cutting. Cuts are broadcast by
                // OwnerCut, so every machine ends up with them once.
                if (view != null ? view.IsMine : Players.IsLocal(data))
                    jav.EnableCutting();
            }
        }

        // ---------------- whirl ----------------

        // A full-circle spin with its own reach and damage multipliers and a cutting guard.
        internal void OwnerWhirl()
        {
            if (gun == null || data == null || data.dead || !data.isPlaying || throwLock > 0f || player == null) return;
            Form form = CurrentForm;

            // A temporary profile built per spin. Its Windup, FollowThrough and timings stay zero
            // because ApplyHits reads only Reach, Arc, Damage, Knock and Pull.
            Form whirl = new Form
            {
                Name = "Willow Way",
                Arc = 360f,
                Reach = form.Reach * Mathf.Clamp(Plugin.WillowReach.Value, 0.3f, 3f),
                Damage = form.Damage * Mathf.Max(0f, Plugin.WillowDamage.Value),
                Knock = 1.2f, Pull = 0f,
            };
            Vector2 aim = Aim();
            // The spin never consumes or applies an armed ambush.
            bool hit = ApplyHits(whirl, aim, out Vector2 hitPoint, allowAmbush: false);
            float reach = Reach(whirl) + 0.35f;
            float guard = Plugin.RazorBladeGuard.Value ? Mathf.Clamp(Plugin.WillowGuardTime.Value, 0f, 2f) : 0f;

            PlayWhirl(aim, reach, guard, hit, hitPoint);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Whirl), player.playerID,
                    aim.x, aim.y, reach, guard, hit, hitPoint.x, hitPoint.y);

            if (!whirlLogged)
            {
                whirlLogged = true;
                Plugin.Log?.LogInfo($"Willow Way: first spin ({form.Name}, reach {reach:0.#}, hit {hit}, guard {guard:0.##}s).");
            }
        }

        private static bool whirlLogged;

        [UnboundRPC]
        public static void RPCA_Whirl(int playerID, float ax, float ay, float reach, float guardTime, bool hit, float hx, float hy)
        {
            var me = Find(playerID);
            if (me != null) me.PlayWhirl(new Vector2(ax, ay), reach, guardTime, hit, new Vector2(hx, hy));
        }

        private void PlayWhirl(Vector2 aim, float reach, float guardTime, bool hit, Vector2 hitPoint)
        {
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();

            // A 180° cone around the aim is the whole circle, since angles are measured up to 180.
            OpenGuard(aim, GuardCut, guardTime, 180f, reach);

            if (GhostCloakEffect.IsHiddenHere(player) || gun == null) return;

            float baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            float flip = aim.x < 0f ? -1f : 1f;
            float radius = Mathf.Max(0.5f, reach - 0.35f);
            try
            {
                RazorArc.Spawn(transform, baseDeg, 180f * flip, -180f * flip, radius,
                    0.3f * radius, 0.78f * radius, 0.18f, 0.24f, WhirlTint);
                RazorArc.Spawn(transform, baseDeg + 90f, 180f * flip, -180f * flip, radius * 0.8f,
                    0.2f * radius, 0.6f * radius, 0.22f, 0.2f, CurrentForm.Tint);
            }
            catch (Exception e) { Plugin.Log?.LogWarning($"Willow Way trail failed: {e.Message}"); }

            if (hit) RazorFx.Flash(hitPoint, 1.5f * BodyScale(), Color.white, 0.05f);
            Sfx.Play("whirl", 0.9f, UnityEngine.Random.Range(0.95f, 1.08f));
            GamefeelManager.GameFeel(aim * 0.3f);
        }

        // ---------------- RPCs ----------------

        [UnboundRPC]
        public static void RPCA_Swing(int playerID, float ax, float ay, int side, bool hit, float hx, float hy,
                                      int guardMode, float guardTime, float guardCone, float guardReach, bool lunged)
        {
            var me = Find(playerID);
            if (me != null) me.PlaySwing(new Vector2(ax, ay), side, hit, new Vector2(hx, hy), guardMode, guardTime, guardCone, guardReach, lunged);
        }

        [UnboundRPC]
        public static void RPCA_Charge(int playerID, bool on)
        {
            var me = Find(playerID);
            if (me != null) me.remoteCharging = on;
        }

        [UnboundRPC]
        public static void RPCA_LungeHit(int playerID, float x, float y)
        {
            var me = Find(playerID);
            if (me != null) me.LungeHitFx(new Vector2(x, y));
        }

        private static RazorEffect Find(int playerID)
        {
            var p = Players.ById(playerID);
            var e = p != null ? p.GetComponent<RazorEffect>() : null;
            // Effects without a bound gun are ignored, so RPCs for a player still being set up do
            // nothing.
            return (e != null && e.gun != null) ? e : null;
        }

        // ---------------- blade guard ----------------

        private void OpenGuard(Vector2 aim, int mode, float time, float cone, float reach)
        {
            if (mode == GuardNone || time <= 0f || aim.sqrMagnitude < 0.0001f) return;
            guardMode = mode;
            guardAim = aim.normalized;
            guardCone = cone;
            guardReach = reach;
            guardUntil = Time.time + time;
            if (!Guarding.Contains(this)) Guarding.Add(this);
        }

        private void CloseGuard()
        {
            guardMode = GuardNone;
            Guarding.Remove(this);
        }

        private bool GuardUp => guardMode != GuardNone && Time.time < guardUntil && data != null && !data.dead && isActiveAndEnabled;

        // Only the projectile's owner (or a local projectile) decides its fate.
        private static bool Decides(ProjectileHit proj)
        {
            if (proj == null) return false;
            var view = ViewOf(proj);
            // Projectiles with no view are decided locally. Networked ones are decided only by
            // their owner, so the outcome is computed on one machine.
            return view == null || view.IsMine;
        }

        private static PhotonView ViewOf(ProjectileHit proj)
        {
            return proj.view != null ? proj.view : proj.GetComponent<PhotonView>();
        }

        // Whether this guard applies to an enemy, blockable, non-javelin projectile.
        private bool Guards(ProjectileHit proj)
        {
            if (!GuardUp || proj == null || proj.unblockable) return false;
            Player shooter = proj.ownPlayer;
            if (shooter == null || shooter == player || shooter.teamID == player.teamID) return false;
            if (proj.GetComponent<RazorJavelin>() != null) return false;
            if (data.block != null && data.block.IsBlocking()) return false;
            return true;
        }

        private static void PruneGuards()
        {
            for (int i = Guarding.Count - 1; i >= 0; i--)
            {
                var g = Guarding[i];
                if (g == null || !g.GuardUp) Guarding.RemoveAt(i);
            }
        }

        // A projectile hitting a guarding player's body: intercepted if its incoming
        // direction or its hit point lies inside the guard cone.
        internal static bool TryGuardHit(ProjectileHit proj, HitInfo hit)
        {
            if (hit == null || hit.transform == null || !Decides(proj)) return false;
            Player owner = hit.transform.GetComponentInParent<Player>();
            if (owner == null) return false;
            RazorEffect guard = owner.GetComponent<RazorEffect>();
            if (guard == null || !guard.Guards(proj)) return false;

            Vector2 o = owner.transform.position;
            MoveTransform move = proj.GetComponent<MoveTransform>();
            Vector2 axis = move != null ? -(Vector2)move.velocity : Vector2.zero;
            Vector2 toIt = (Vector2)hit.point - o;
            // The test passes if either the incoming direction or the hit point falls inside the
            // cone.
            bool axisOk = axis.sqrMagnitude > 0.01f && Vector2.Angle(guard.guardAim, axis) <= guard.guardCone;
            bool pointOk = toIt.sqrMagnitude > 0.0001f && Vector2.Angle(guard.guardAim, toIt) <= guard.guardCone;
            if (!axisOk && !pointOk) return false;

            guard.Intercept(proj, hit.point, true);
            return true;
        }

        // A projectile in flight entering a guard's zone: reach, cone and no wall between.
        internal static bool TryGuardZone(RayCastTrail trail, ref Vector3 lastPos)
        {
            PruneGuards();
            if (Guarding.Count == 0) return false;
            if (!Decides(trail.GetComponent<ProjectileHit>())) return false;
            Vector2 headPos = trail.transform.position;
            for (int i = 0; i < Guarding.Count; i++)
            {
                var guard = Guarding[i];
                if (!guard.Guards(trail.GetComponent<ProjectileHit>())) continue;
                Vector2 toHit = headPos - (Vector2)guard.transform.position;
                float dist = toHit.magnitude;
                if (dist > guard.guardReach + trail.size) continue;
                // Within 0.35 m of the centre, cone and wall checks are skipped, so a projectile
                // already at the body is always caught.
                if (dist > 0.35f && Vector2.Angle(guard.guardAim, toHit) > guard.guardCone) continue;
                if (dist > 0.35f && guard.FirstTerrainHit(guard.transform.position, headPos, out _)) continue;
                // Only a deflection moves the trail's last position to the projectile's new place,
                // so the trail does not streak back to the catch point.
                if (guard.Intercept(trail.GetComponent<ProjectileHit>(), headPos, false))
                    lastPos = trail.GetComponent<ProjectileHit>().transform.position;
                return true;
            }
            return false;
        }

        // Deflect mode sends a networked projectile back along the guard aim, from a point
        // clear of the body and short of any wall; otherwise the projectile is cut
        // (destroyed). Returns whether a deflection followed.
        private bool Intercept(ProjectileHit proj, Vector2 at, bool atBody)
        {
            try
            {
                var view = ViewOf(proj);
                // Deflection needs a PhotonView to sync the new path. Projectiles without one are
                // cut instead, even in deflect mode.
                if (guardMode == GuardDeflect && view != null)
                {
                    var move = proj.GetComponent<MoveTransform>();
                    // The returned shot keeps its incoming speed but never goes slower than 25. A
                    // projectile with no mover uses 40.
                    float speed = move != null ? Mathf.Max(((Vector2)move.velocity).magnitude, 25f) : 40f;
                    Vector2 back = guardAim;
                    Vector2 origin = transform.position;
                    float minOut = Players.Radius(player) + 0.55f;
                    Vector2 catchAt = proj.transform.position;
                    if (atBody || (catchAt - origin).magnitude < minOut)
                        catchAt = origin + back * minOut;
                    if (FirstTerrainHit(origin, catchAt, out float wallDist))
                        catchAt = origin + (catchAt - origin).normalized * Mathf.Max(0f, wallDist - 0.08f);
                    Vector2 vel = back * speed;
                    ApplyDeflect(proj, player, catchAt, vel);
                    ParryFx(at, true);
                    if (Players.Networked)
                        NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_Deflect), view.ViewID, player.playerID,
                            catchAt.x, catchAt.y, vel.x, vel.y);
                    return true;
                }
                ParryFx(at, false);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(RazorEffect), nameof(RPCA_BladeCut), player.playerID, at.x, at.y);

                // Networked objects are destroyed through Photon by their owner. Anything else is
                // destroyed locally.
                if (view != null && view.IsMine) PhotonNetwork.Destroy(proj.gameObject);
                else UnityEngine.Object.Destroy(proj.gameObject);
                return false;
            }
            catch (Exception e) { if (!guardWarned) { guardWarned = true; Plugin.Log?.LogWarning("Razor blade guard failed (further errors hidden): " + e.Message); } }
            return false;
        }

        // Moves and turns a deflected projectile; with a razor owner it becomes that
        // player's projectile, without one its trail is marked as blocked.
        private static void ApplyDeflect(ProjectileHit proj, Player razor, Vector2 pos, Vector2 vel)
        {
            var t = proj.transform;
            t.position = new Vector3(pos.x, pos.y, t.position.z);
            var move = proj.GetComponent<MoveTransform>();
            if (move != null) move.velocity = new Vector3(vel.x, vel.y, move.velocity.z);
            if (vel.sqrMagnitude > 0.0001f)
                t.rotation = Quaternion.LookRotation(new Vector3(vel.x, vel.y, 0f), Vector3.forward);

            proj.RemoveOwnPlayerFromPlayersHit();
            proj.sinceReflect = 0f;
            var trail = proj.GetComponent<RayCastTrail>();
            if (razor != null)
            {
                var own = razor.data != null ? razor.data.healthHandler : null;
                if (own != null) proj.AddPlayerToHeld(own);
                proj.ownPlayer = razor;
                if (trail != null)
                {
                    // The trail's team becomes the deflecting player's id.
                    trail.teamID = razor.playerID;
                    // Resetting the spawn time makes the deflected trail act as newly fired.
                    if (TrailSpawnTimeField != null) TrailSpawnTimeField.SetValue(trail, Time.time);
                }
            }
            else if (trail != null) trail.WasBlocked();
        }

        [UnboundRPC]
        public static void RPCA_Deflect(int viewID, int razorID, float px, float py, float vx, float vy)
        {
            var p = Players.ById(razorID);
            var view = PhotonView.Find(viewID);
            var proj = view != null ? view.GetComponent<ProjectileHit>() : null;
            if (proj != null) ApplyDeflect(proj, p, new Vector2(px, py), new Vector2(vx, vy));
            var razor = Find(razorID);
            if (razor != null) razor.ParryFx(new Vector2(px, py), true);
        }

        [UnboundRPC]
        public static void RPCA_BladeCut(int razorID, float x, float y)
        {
            var razor = Find(razorID);
            if (razor != null) razor.ParryFx(new Vector2(x, y), false);
        }

        private static readonly Color WhirlTint = new Color(1f, 0.86f, 0.45f);

        private void PlaySwing(Vector2 aim, int side, bool hit, Vector2 hitPoint, int guard, float guardTime, float guardCone, float guardReach, bool lunged)
        {
            Form form = CurrentForm;
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();

            OpenGuard(aim, guard, guardTime, guardCone, guardReach);

            float baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            float flip = aim.x < 0f ? -1f : 1f;
            int blade = form.Twin ? Mathf.Clamp(side, 0, 1) : 0;
            // The straight razor always uses side 1 in OwnerSwing, so it sweeps the opposite way
            // to the scythe.
            float sign = (form.Scythe || side == 0) ? 1f : -1f;     // scythe and first blade one way, second the other
            lastSide = side;
            sinceSwing[blade] = 0f;
            swingSign[blade] = sign;
            swingAngle[blade] = baseDeg;
            swingFlip[blade] = flip;

            // Swinging reveals a cloaked caster.
            var cloak = GetComponent<GhostCloakEffect>();
            if (cloak != null) cloak.Reveal();

            if (GhostCloakEffect.IsHiddenHere(player) || gun == null) return;

            float scale = BodyScale();
            float reach = form.Reach * scale;
            float from, to;
            SweepRange(form, sign, out from, out to);
            try
            {
                RazorArc.Spawn(transform, baseDeg, from * flip, to * flip, reach,
                    form.TrailInnerLead * reach, form.TrailInnerTail * reach,
                    form.SwingTime, form.TrailFade, form.Tint);
            }
            catch (Exception e) { Plugin.Log?.LogWarning($"Razor swish trail failed: {e.Message}"); }

            // The lunge streak lasts as long as the flight.
            if (lunged)
            {
                try
                {
                    // Remote machines get an extra 0.08 s on the streak to cover RPC delay.
                    float flight = LungeDistance / LungeSpeed + (Players.IsLocal(data) ? 0.02f : 0.10f);
                    RazorStreak.Spawn(transform, flight, Players.Radius(player) * 1.5f, form.Tint);
                }
                catch (Exception e) { Plugin.Log?.LogWarning($"Razor lunge streak failed: {e.Message}"); }
            }

            if (hit)
            {
                float hitDeg = baseDeg, rel = 0f;
                Vector2 rel0 = hitPoint - (Vector2)transform.position;
                if (rel0.sqrMagnitude > 0.0001f)
                {
                    hitDeg = Mathf.Atan2(rel0.y, rel0.x) * Mathf.Rad2Deg;
                    float signed = Mathf.DeltaAngle(baseDeg, hitDeg) * flip;    // angle along the arc
                    // Converts the hit's angle along the arc into sweep progress, then into the
                    // time the eased blade reaches it, so the flash is delayed to match.
                    float progress = SwingCurveInverse(Mathf.Clamp01(Mathf.InverseLerp(from, to, signed)));
                    rel = progress * form.SwingTime;  // the time the blade reaches the hit
                }
                // Flash and slash at the hit point, delayed until the blade gets there.
                RazorFx.Flash(hitPoint, 1.3f * scale, Color.white, rel);
                RazorFx.Slash(hitPoint, hitDeg + 90f, 1.8f * scale, Color.Lerp(form.Tint, Color.white, 0.5f), rel);
            }
        }

        void LateUpdate()
        {
            // Poses the drawn blades around the gun each frame.
            if (gun == null || blades[0] == null || data == null) return;
            Form form = Forms[Mathf.Clamp(builtForm, 0, Forms.Length - 1)];
            bool visible = !data.dead && gun.gameObject.activeInHierarchy
                        && !GhostCloakEffect.IsHiddenHere(player) && throwLock <= 0f;
            SetVisible(blades[0], visible);
            SetVisible(blades[1], visible && form.Twin);
            if (!visible) return;

            Vector2 pivot = transform.position;
            Vector2 muzzle = (Vector2)gun.transform.position - pivot;
            Vector2 aim = AimVisual();
            if (aim.sqrMagnitude < 0.0001f) aim = Vector2.right;
            aim.Normalize();
            float baseDeg = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            float flip = aim.x < 0f ? -1f : 1f;

            float m = BodyScale() * (1f + 0.25f * returnPop);
            float ls = Mathf.Abs(transform.lossyScale.x);
            if (ls < 0.0001f) ls = 1f;
            for (int b = 0; b < (form.Twin ? 2 : 1); b++)
            {
                Pose(form, b, out float offset, out float thrust, out float locked);
                float idle = IdleOffset(form, b);
                float dial = locked > 0f ? Mathf.LerpAngle(baseDeg, swingAngle[b], locked) : baseDeg;
                // Past the halfway point of the recover, the blade keeps the mirror it swung with,
                // even if the aim has crossed sides.
                float sign = locked > 0.5f ? swingFlip[b] : flip;
                float rotated = Mathf.DeltaAngle(baseDeg + idle * flip, dial + offset * sign);
                // A charging blade is drawn back toward 150° (130° for the second twin) and pulled
                // 0.25 inward.
                float drawn = chargeVisual > 0f ? Mathf.Lerp(offset, 150f - b * 20f, chargeVisual) : offset;
                float thrustN = chargeVisual > 0f ? Mathf.Lerp(thrust, -0.25f, chargeVisual) : thrust;

                float deg = dial + drawn * sign;
                Vector2 pitch = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad));
                Vector2 anchor = pivot + Rotate(muzzle, rotated) + pitch * thrustN * m;
                if (form.Twin && b == 1)
                {
                    Vector2 lateral = new Vector2(-aim.y, aim.x) * flip;
                    anchor += (-lateral * 0.18f - aim * 0.1f) * m;
                }

                var trans = blades[b].transform;
                trans.position = new Vector3(anchor.x, anchor.y, gun.transform.position.z);
                trans.rotation = Quaternion.Euler(0f, 0f, deg);
                // Divides by the parent's lossy scale so the world-space width equals SpriteWidth
                // times the body multiplier.
                float widthScale = form.SpriteWidth * m / ls;
                trans.localScale = new Vector3(widthScale, widthScale * sign, 1f);
                // A charging blade glows, pulsing once fully charged.
                Color tint = Color.white;
                if (chargeVisual > 0f)
                {
                    float pulse = chargeVisual >= 0.999f ? 0.55f + 0.45f * Mathf.Sin(Time.time * 30f) : chargeVisual * 0.4f;
                    tint = Color.Lerp(tint, new Color(1f, 0.82f, 0.35f), pulse);
                }
                if (form.Twin && b == 1)
                    tint *= new Color(0.8f, 0.8f, 0.85f, 1f);
                blades[b].color = tint;
            }
        }

        // Each blade's resting angle off the aim.
        private static float IdleOffset(Form form, int i)
        {
            if (form.Scythe) return 35f;
            if (form.Twin) return i == 0 ? 12f : -16f;
            return 4f;
        }

        // One blade through the action: offset/thrust (degrees/metres off the aim),
        // locked (0 = follows the aim, 1 = held on the swing's own angle).
        private void Pose(Form form, int i, out float offset, out float thrust, out float locked)
        {
            // Starting at 99 seconds puts an unswung blade in the idle branch.
            float t = sinceSwing[i];   // seconds since THIS blade started, 99 at no history
            float idle = IdleOffset(form, i);
            float swing = Mathf.Max(0.02f, form.SwingTime);
            float hold = Mathf.Max(0.02f, form.Recover);
            float from, to;
            SweepRange(form, swingSign[i], out from, out to);
            thrust = 0f;

            if (t < swing)
            {
                float u = t / swing;
                offset = Mathf.Lerp(from, to, SwingCurve(u));
                thrust = (form.Scythe ? 0.25f : 0.18f)
                    * Mathf.Sin(Mathf.Min(1f, u * 1.4f) * Mathf.PI);
                locked = 1f;
            }
            else if (t < swing + hold)
            {
                float u = Smooth((t - swing) / hold);
                offset = Mathf.Lerp(to, idle, u);
                locked = 1f - u;
            }
            else
            {
                offset = idle;
                locked = 0f;
            }
        }

        // ---------------- math / visuals ----------------

        private static Vector2 Rotate(Vector2 v, float degrees)
        {
            float c = degrees * Mathf.Deg2Rad;
            float cos = Mathf.Cos(c), sin = Mathf.Sin(c);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        private static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        private static void SetVisible(SpriteRenderer sr, bool on)
        {
            if (sr != null && sr.enabled != on) sr.enabled = on;
        }

        // The character's size relative to the base, clamped, so effects scale with the hero.
        private float BodyScale()
        {
            // Without a player, the base scale is used, giving a factor of 1.
            float s = player != null ? Mathf.Abs(player.transform.lossyScale.x) : BaseBodyScale;
            return Mathf.Clamp(s / BaseBodyScale, 0.6f, 3f);
        }

        // A profile's reach at the hero's size.
        private float Reach(Form form)
        {
            return form.Reach * BodyScale();
        }

        // ---------------- gun discovery + visual ----------------

        private void BindGun()
        {
            UnbindGun();

            gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (gun == null) return;

            // The gun-to-effect map lets gun-side hooks find the effect; an entry is removed only
            // by its owner in UnbindGun.
            ByGun[gun] = this;
            HideGunModel();     // the blades replace the stock gun model
            BuildBlades();
        }

        private void UnbindGun()
        {
            if (resetDirRoutine != null)
            {
                StopCoroutine(resetDirRoutine);
                resetDirRoutine = null;
                if (gun != null && ForceShootDirField != null) ForceShootDirField.SetValue(gun, Vector3.zero);
            }
            if (gun != null && ByGun.TryGetValue(gun, out var owner) && owner == this)
                ByGun.Remove(gun);

            foreach (var r in hiddenRenderers)
                if (r != null) r.enabled = true;
            foreach (var b in hiddenBehaviours)
                if (b != null) b.enabled = true;
            hiddenRenderers.Clear();
            hiddenBehaviours.Clear();

            DestroyBlades();
            gun = null;
        }

        // Hides the gun's "Handle" and "Barrel" renderers and shadow polygons under "Spring".
        private void HideGunModel()
        {
            Transform spring = gun.transform.Find("Spring");
            if (spring == null) return;

            foreach (var path in new[] { "Handle", "Barrel" })
            {
                var node = spring.Find(path);
                if (node == null) continue;
                foreach (var r in node.GetComponentsInChildren<Renderer>(true))
                {
                    // Only renderers this code disabled are recorded, so unbinding never turns on
                    // parts that were already off.
                    if (!r.enabled) continue;
                    r.enabled = false;
                    hiddenRenderers.Add(r);
                }
                foreach (var b in node.GetComponentsInChildren<SFPolygon>(true))
                {
                    if (!b.enabled) continue;
                    b.enabled = false;
                    hiddenBehaviours.Add(b);
                }
            }
        }

        // ---------------- the razor itself ----------------

        // One blade sprite, or two for the twin razors.
        private void BuildBlades()
        {
            DestroyBlades();
            if (gun == null) return;

            // Reads the form again, so blades built from BindGun match the current form even
            // before Update has run.
            formIndex = FormIndex;
            builtForm = formIndex;
            Form form = CurrentForm;
            Sprite art = form.Scythe ? ScytheSprite : StraightSprite;
            if (art == null) return;

            int count = form.Twin ? 2 : 1;

            for (int i = 0; i < count; i++)
                blades[i] = Visuals.MakeWorldSprite("RR_Razor" + i, transform, art, Color.white,
                    gun.gameObject.layer, i == 0 ? 11 : 10);
        }

        private void DestroyBlades()
        {
            for (int i = 0; i < blades.Length; i++)
            {
                if (blades[i] != null) UnityEngine.Object.Destroy(blades[i].gameObject);
                blades[i] = null;
            }
            builtForm = -1;
        }

        // The two blade sprites, loaded once and shared.
        internal static Sprite StraightSprite => straightSprite ?? (straightSprite = LoadSprite("razor_straight", FxSpec.RazorStraightPivotX, FxSpec.RazorStraightPivotY));
        internal static Sprite ScytheSprite { get { return scytheSprite ?? (scytheSprite = LoadSprite("razor_scythe", FxSpec.RazorScythePivotX, FxSpec.RazorScythePivotY)); } }

        private static Sprite LoadSprite(string name, float pivotX, float pivotY)
        {
            Texture2D tex = LoadTexture("RedRisingCards.Fx." + name + ".png");
            if (tex == null) return null;
            // Pixels-per-unit equals the texture width, so the sprite is 1 unit wide and the scale
            // sets its width in world units.
            var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(pivotX, pivotY), tex.width);
            s.name = "RR_" + name;
            return s;
        }

        internal static Texture2D LoadTexture(string resource)
        {
            using (Stream stream = typeof(RazorEffect).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null) { Plugin.Log?.LogWarning($"Missing resource '{resource}'."); return null; }
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!ImageConversion.LoadImage(tex, ms.ToArray())) return null;
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    return tex;
                }
            }
        }

        internal static readonly Dictionary<Gun, RazorEffect> ByGun = new Dictionary<Gun, RazorEffect>();
        internal static readonly Dictionary<PlayerVelocity, RazorEffect> Lunging = new Dictionary<PlayerVelocity, RazorEffect>();
        internal static readonly List<RazorEffect> Guarding = new List<RazorEffect>();
        private static readonly FieldInfo TrailSpawnTimeField = AccessTools.Field(typeof(RayCastTrail), "timeAtSpawn");
    }
}
