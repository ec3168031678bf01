/*
 * Card effects that hang off a player as StackingEffect components, with static helpers that other
 * code queries to scale damage, recharge or charge time, or calls when a hit lands. Each gameplay
 * change or effect is run on the local client first, then sent through the same Unbound RPC to the
 * other clients when the game is networked, so every client applies the same call. The FX handlers
 * catch their own exceptions and log a warning instead of throwing. Comet Gauntlet is stateful:
 * OwnerPunch starts a charge and registers it in a static map keyed by PlayerVelocity, TickDash
 * then drives it each fixed step, and EndDash or ResetAll clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using RedRisingCards.Util;

namespace RedRisingCards.Effects
{
    // ==================== Wrathbolt (rage branch) ====================

    public class WrathboltEffect : StackingEffect
    {
        /// <summary>
        /// Used at alpha 0.55 for the heal flash.
        /// </summary>
        private static readonly Color Blood = new Color(1f, 0.18f, 0.12f, 1f);
        /// <summary>
        /// Static, so the first-strike log line is written once for all holders together, not once
        /// per holder.
        /// </summary>
        private static bool logged;

        /// <summary>
        /// Holding the card means having the component on the player object; a null player never
        /// counts.
        /// </summary>
        internal static bool Owns(Player p)
        {
            return p != null && p.GetComponent<WrathboltEffect>() != null;
        }

        /// <summary>
        /// The factor is 1 + max(0, rage scale) × the Rage Knight bonus. For example, a scale of
        /// 0.5 and a bonus of 0.4 give ×1.2. Non-holders always get 1.
        /// </summary>
        internal static float DamageFactor(Player p)
        {
            if (!Owns(p))
                return 1f;
            return 1f + Mathf.Max(0f, Plugin.WrathRageScale.Value) * RageKnightEffect.BonusOf(p);
        }

        /// <summary>Heals the owner per strike, here and on the other clients.</summary>
        internal static void OwnerLifesteal(Player owner, float dealt, float factor)
        {
            if (owner == null)
                return;
            // The lifesteal ratio is clamped to 0..2, so dealing 50 damage at a ratio of 0.3 heals
            // 15. The factor argument only feeds the log line.
            float amount = dealt * Mathf.Clamp(Plugin.WrathLifesteal.Value, 0f, 2f);
            // Heals of 0.01 or less send no RPC at all.
            if (amount > 0.01f)
            {
                // Applied here first; RPC_Others then reaches only the remaining clients, so this
                // client does not heal twice.
                RPCA_WrathHeal(owner.playerID, amount);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(WrathboltEffect), nameof(RPCA_WrathHeal), owner.playerID, amount);
            }
            // The first strike is logged even when it healed nothing.
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Wrathbolt: first strike (x{factor:0.##} damage, {dealt:0} dealt, healed {amount:0}).");
            }
        }

        [UnboundRPC]
        public static void RPCA_WrathHeal(int playerID, float amount)
        {
            // Runs on every client, so the player is found again by ID rather than passed as an
            // object.
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || amount <= 0f)
                return;
            // Capped at max health. At 90 of 100 health, a 15 heal lands on 100.
            p.data.health = Mathf.Min(p.data.maxHealth, p.data.health + amount);
            // The heal still applies, but the flash is skipped for a player hidden on this client,
            // because it would be drawn at their position.
            if (GhostCloakEffect.IsHiddenHere(p))
                return;
            UnlockFx.Flash(p.transform.position, 2f, new Color(Blood.r, Blood.g, Blood.b, 0.55f), 0.22f, 31);
        }
    }

    // ==================== Phantom Drill (ghost branch) ====================

    public class PhantomDrillEffect : StackingEffect
    {
        /// <summary>
        /// Tint for both ram slashes and the ram ring.
        /// </summary>
        private static readonly Color Violet = new Color(0.72f, 0.45f, 1f, 1f);
        /// <summary>
        /// Separate once-only flags for the first dash and the first ram.
        /// </summary>
        private static bool logged, loggedRam;

        /// <summary>
        /// Cached so that OnDestroy unsubscribes from the same Block it subscribed to in Start.
        /// </summary>
        private Block block;

        protected override void Awake()
        {
            base.Awake();
            // Read after base.Awake, which is where data is expected to be ready.
            block = data != null ? data.block : null;
        }

        /// <summary>
        /// Subscribed in Start and removed in OnDestroy, so each handler is attached exactly once
        /// per component.
        /// </summary>
        private void Start()
        {
            if (block != null)
                block.BlockAction += OnBlock;
        }

        private void OnDestroy()
        {
            if (block != null)
                block.BlockAction -= OnBlock;
        }

        /// <summary>
        /// On a block, the cloak and the dash are each triggered only if their partner component is
        /// on the same player, so either one can fire without the other.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (data == null || data.dead || !data.isPlaying)
                return;
            GhostCloakEffect ghost = GetComponent<GhostCloakEffect>();
            if (ghost != null)
                ghost.StartCloak(Mathf.Max(0f, Plugin.PhantomExtraCloak.Value));
            HelldiverEffect hd = GetComponent<HelldiverEffect>();
            // The dash is the owner's own movement input.
            if (hd != null && Players.IsLocal(data))
                hd.OwnerDash(1f + Mathf.Max(0f, Plugin.PhantomDashBonus.Value));
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Phantom Drill: first phantom dash (cloak {ghost != null}, drill {hd != null}).");
            }
        }

        // ---- Ram ----

        /// <summary>If this hit is a phantom ram, apply the ram damage, play the FX and return true (the
        /// original dash-hit damage is then blocked). The check is "owns the branch AND is cloaked right now".</summary>
        internal static bool OwnerPhantomRam(Player owner, Player target, Vector2 dir)
        {
            // Returns false, leaving the normal hit untouched, for non-holders or a missing owner
            // or target.
            if (owner == null || target == null || owner.GetComponent<PhantomDrillEffect>() == null)
                return false;
            GhostCloakEffect ghost = owner.GetComponent<GhostCloakEffect>();
            // The ram needs the cloak to be active at the moment of the hit, not only the cloak
            // card to be held.
            if (ghost == null || !ghost.Cloaked)
                return false;

            // A damage setting of 0 still plays the FX and returns true, so the hit is treated as
            // a ram.
            float damage = Mathf.Max(0f, Plugin.PhantomRamDamage.Value);
            HealthHandler hh = target.data != null ? target.data.healthHandler : null;
            Vector2 point = target.transform.position;
            // The damage vector is dir scaled by damage; its length equals the damage only when
            // dir has unit length.
            if (hh != null && damage > 0f)
                hh.CallTakeDamage(dir * damage, point, null, owner, true);

            // The FX is centred on the target, not on the owner.
            RPCA_PhantomRam(point.x, point.y, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(PhantomDrillEffect), nameof(RPCA_PhantomRam), point.x, point.y, dir.x, dir.y);

            if (!loggedRam)
            {
                loggedRam = true;
                Plugin.Log?.LogInfo($"Phantom Drill: first phantom ram ({damage:0} damage, {Plugin.PhantomRamSilence.Value:0.#}s silence).");
            }
            // Returns true even when no damage could be dealt, for example when the target has no
            // health handler.
            return true;
        }

        [UnboundRPC]
        public static void RPCA_PhantomRam(float x, float y, float dx, float dy)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                // The direction becomes degrees. With a dir of (1,0) the two slashes sit at +30°
                // and −30°, and the second starts 0.04 s later, forming a cross.
                float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                RazorFx.Slash(at, angle + 30f, 2.6f, Violet);
                RazorFx.Slash(at, angle - 30f, 2.6f, Violet, delay: 0.04f);
                UnlockFx.Flash(at, 2.6f, new Color(0.9f, 0.8f, 1f, 1f), 0.20f, 31);
                UnlockFx.Ring(at, 0.2f, 1.8f, Violet, 0.28f, 30);
                // Same clip as the seeker FX, pitched lower (0.85–0.95 against 1.15–1.25).
                Sfx.Play("ambush", 0.85f, UnityEngine.Random.Range(0.85f, 0.95f));
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Phantom Drill FX failed: " + e.Message); }
        }
    }

    // ==================== Gilded Seeker (silver branch) ====================

    public class GildedSeekerEffect : StackingEffect
    {
        /// <summary>
        /// Internal because SeekerGlow reuses the same gold.
        /// </summary>
        internal static readonly Color Gold = new Color(1f, 0.84f, 0.30f, 1f);
        private static bool logged;

        /// <summary>
        /// Both cards are needed: the Gilded Seeker component, and a Peerless Scarred component
        /// that is currently Armed.
        /// </summary>
        internal static bool SeekerArmed(Player p)
        {
            if (p == null || p.GetComponent<GildedSeekerEffect>() == null)
                return false;
            PeerlessScarredEffect scarred = p.GetComponent<PeerlessScarredEffect>();
            return scarred != null && scarred.Armed;
        }

        /// <summary>
        /// Takes any Component, so it can be called with whatever object the caller holds. The cut
        /// is clamped to 0..0.9, so the factor stays within 0.1..1; a cut of 0.25 gives 0.75.
        /// </summary>
        internal static float RechargeFactor(Component c)
        {
            if (c == null || c.GetComponent<GildedSeekerEffect>() == null)
                return 1f;
            return 1f - Mathf.Clamp(Plugin.SeekerRechargeCut.Value, 0f, 0.9f);
        }

        /// <summary>Gives a bullet the seeker's gold glow, once.</summary>
        internal static void MarkSeeker(GameObject bullet)
        {
            // The existing-glow check stops a second glow from stacking on the same bullet.
            if (bullet == null || bullet.GetComponent<SeekerGlow>() != null)
                return;
            bullet.AddComponent<SeekerGlow>();
        }

        /// <summary>An empowered shot from an armed holder just landed: silence the target and play a
        /// one-shot FX everywhere.</summary>
        internal static void OnEmpoweredHit(Player owner, Player target)
        {
            // The silence reuses Helldiver's RPC, so it behaves exactly like Helldiver's own
            // silence.
            float seconds = Mathf.Max(0f, Plugin.SeekerSilence.Value);
            // A zero duration skips the silence, but the FX below still plays.
            if (seconds > 0f)
            {
                HelldiverEffect.RPCA_Silence(target.playerID, seconds);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(HelldiverEffect), nameof(HelldiverEffect.RPCA_Silence), target.playerID, seconds);
            }

            // The position is captured once and passed as plain floats so every client draws at
            // the same point.
            Vector2 at = target.transform.position;
            RPCA_SeekerFx(at.x, at.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GildedSeekerEffect), nameof(RPCA_SeekerFx), at.x, at.y);

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Gilded Seeker: first empowered hit ({seconds:0.#}s silence).");
            }
        }

        [UnboundRPC]
        public static void RPCA_SeekerFx(float x, float y)
        {
            // An FX failure is logged and swallowed so the RPC handler never throws.
            try
            {
                Vector2 at = new Vector2(x, y);
                UnlockFx.Star(at, 3.4f, Gold, 0.32f);
                UnlockFx.Ring(at, 0.2f, 1.9f, Gold, 0.3f, 30);
                Sfx.Play("ambush", 0.8f, UnityEngine.Random.Range(1.15f, 1.25f));
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Gilded Seeker FX failed: " + e.Message); }
        }
    }

    // ==================== Gold thread glow on the seeker's bullets ====================
    // A pulsing gold glow child that keeps a constant world size whatever the bullet's scale.

    public class SeekerGlow : MonoBehaviour
    {
        /// <summary>
        /// A child renderer created in Start. While it is null, Update does nothing.
        /// </summary>
        private SpriteRenderer glow;

        private void Start()
        {
            try
            {
                // Parented to the bullet's transform and on the bullet's layer, so the glow
                // follows the bullet.
                glow = Visuals.MakeWorldSprite("RR_SeekerGlow", transform, Visuals.GlowSprite,
                    GildedSeekerEffect.Gold, gameObject.layer, order: 12);
                glow.sortingLayerName = "Front";
            }
            catch
            {
                // If creating the sprite fails, the component disables itself and stops further
                // Update calls.
                enabled = false;
            }
        }

        private void Update()
        {
            if (glow == null)
                return;
            // The pulse swings between 0.9 and 1.3 at 24 rad/s, about 3.8 times a second.
            float pulse = 1.1f + 0.2f * Mathf.Sin(Time.time * 24f);
            // Dividing by the bullet's world scale keeps the glow the same world size. A bullet
            // scale of 0.5 makes the local scale 2.2 at a pulse of 1.1. The 0.05 floor stops
            // near-zero scales from blowing the glow up.
            float parent = Mathf.Max(0.05f, Mathf.Abs(transform.lossyScale.x));
            glow.transform.localScale = Vector3.one * (pulse / parent);
            // The colour is set every frame at alpha 0.7.
            Color c = GildedSeekerEffect.Gold;
            c.a = 0.7f;
            glow.color = c;
        }

        private void OnDestroy()
        {
            // The child is destroyed explicitly when the glow component goes away.
            if (glow != null)
                UnityEngine.Object.Destroy(glow.gameObject);
        }
    }

    // ==================== Comet Gauntlet (divine branch) ====================
    // Charge a fixed distance along the owner's aim; anything on an enemy team in the way is hit once,
    // damaged, and launched. The movement is driven through the PlayerVelocity.velocity field.

    public class CometGauntletEffect : StackingEffect
    {
        /// <summary>
        /// The speed left along the dash when it ends. At a charge speed of 20, this caps the exit
        /// speed at 7.
        /// </summary>
        private const float ExitFraction = 0.35f;  // leftover speed at the distance, as a fraction of charge speed
        private static readonly Color Fire = new Color(1f, 0.62f, 0.18f, 1f);
        private static bool logged, loggedHit;
        /// <summary>
        /// The velocity field is reached by reflection. If the lookup returns null, OwnerPunch and
        /// TickDash both bail out.
        /// </summary>
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Maps a velocity component to the charge driving it. An entry is added in OwnerPunch and
        /// removed in EndDash, but only by the instance that still owns it.
        /// </summary>
        internal static readonly Dictionary<PlayerVelocity, CometGauntletEffect> Dashing = new Dictionary<PlayerVelocity, CometGauntletEffect>();

        // Only live holders of the card are ever walked over here (Awake/OnDestroy maintain the list).
        private static readonly List<CometGauntletEffect> All = new List<CometGauntletEffect>();

        /// <summary>
        /// Player IDs already struck during the current charge; cleared whenever a new charge
        /// starts.
        /// </summary>
        private readonly HashSet<int> hits = new HashSet<int>();
        private PlayerVelocity dashVel;
        private Vector2 dashDir;
        /// <summary>
        /// Counts down in world units as TickDash moves the player.
        /// </summary>
        private float dashLeft;      // metres still to travel
        private float dashTimeLeft;  // watchdog, so the override can't outlive a charge that somehow ended

        /// <summary>
        /// True only while a velocity is held and distance remains.
        /// </summary>
        internal bool IsDashing
        {
            get { return dashVel != null && dashLeft > 0f; }
        }

        /// <summary>
        /// The config speed, with a floor of 5 units per second.
        /// </summary>
        private static float Speed
        {
            get { return Mathf.Max(5f, Plugin.CometSpeed.Value); }
        }

        /// <summary>Charge-time factor for a holder who is flying with Gravity Boots; 1 for anyone else.</summary>
        internal static float ChargeFactor(Player p)
        {
            // Only a holder who is currently flying with Gravity Boots gets the cut, clamped to
            // 0..0.9; a cut of 0.4 gives 0.6.
            if (p == null || p.GetComponent<CometGauntletEffect>() == null)
                return 1f;
            GravityBootsEffect boots = p.GetComponent<GravityBootsEffect>();
            if (boots == null || !boots.Flying)
                return 1f;
            return 1f - Mathf.Clamp(Plugin.CometChargeCut.Value, 0f, 0.9f);
        }

        /// <summary>Round reset: a charge stopped mid-distance otherwise keeps sliding through the new round.</summary>
        internal static void ResetAll()
        {
            // Walks a copy of the list. The null check skips components that Unity has already
            // destroyed.
            foreach (CometGauntletEffect g in All.ToArray())
            {
                if (g != null)
                    g.EndDash();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Registered here so that ResetAll can reach every live holder.
            All.Add(this);
        }

        /// <summary>
        /// Ending the dash when the component is disabled keeps a stale entry out of Dashing.
        /// </summary>
        private void OnDisable()
        {
            EndDash();
        }

        private void OnDestroy()
        {
            EndDash();
            All.Remove(this);
        }

        /// <summary>Starts a charge along the owner's aim while flying.</summary>
        internal void OwnerPunch()
        {
            // A charge cannot start while dead, stunned, not playing, or without the reflected
            // field.
            if (data == null || data.dead || !data.isPlaying || data.isStunned
                || player == null || VelocityField == null)
                return;
            GravityBootsEffect boots = GetComponent<GravityBootsEffect>();
            if (boots == null || !boots.Flying)
                return;
            // The distance is clamped to 0..30. Anything up to 0.01 cancels the punch.
            float distance = Mathf.Clamp(Plugin.CometDistance.Value, 0f, 30f);
            if (distance <= 0.01f || data.playerVel == null)
                return;

            // Prefers the input's aim and falls back to the stored aim. A squared length under
            // 0.01 means a length under 0.1, which counts as no aim.
            Vector2 dir = data.input != null ? data.input.aimDirection : Vector2.zero;
            if (dir.sqrMagnitude < 0.01f)
                dir = data.aimDirection;
            if (dir.sqrMagnitude < 0.01f)
                return;
            dir.Normalize();

            // Clears any earlier charge and its map entry before the new one takes over.
            EndDash();
            dashVel = data.playerVel;
            dashDir = dir;
            dashLeft = distance;
            // The watchdog allows 1.6× the nominal travel time plus 0.05 s. For 8 units at 20 u/s,
            // that is 0.4 s nominal and a 0.69 s limit.
            dashTimeLeft = distance / Speed * 1.6f + 0.05f;
            hits.Clear();
            Dashing[dashVel] = this;
            // Sets the full speed at once so motion starts before the first tick.
            VelocityField.SetValue(dashVel, dir * Speed);

            // The nominal travel time, sent only to size the streak FX.
            float duration = distance / Speed;
            RPCA_Comet(player.playerID, dir.x, dir.y, duration);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(CometGauntletEffect), nameof(RPCA_Comet), player.playerID, dir.x, dir.y, duration);

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Comet Gauntlet: first comet dash ({distance:0.#} units at {Speed:0} u/s).");
            }
        }

        /// <summary>Drives the velocity while a charge lasts.</summary>
        internal void TickDash(PlayerVelocity pv)
        {
            // A different velocity component, or a missing field, ends the charge instead of
            // driving the wrong body.
            if (pv == null || pv != dashVel || VelocityField == null)
            {
                EndDash();
                return;
            }
            float speed = Speed;
            // The fixed step is scaled by the game's time scale, so slow motion shortens each step
            // and a scale of 0 pauses the charge.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            bool alive = data != null && !data.dead && data.isPlaying && !data.isStunned;
            if (dashLeft <= 0.001f || dashTimeLeft <= 0f || !alive)
            {
                // Done (or cut off): don't kill the momentum — cap the speed along the dash at the
                // exit fraction of the charge speed.
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                // Only the component along the dash is reduced; sideways velocity is kept. At a
                // speed of 20, the exit cap is 7, so an along-speed of 20 has 13 removed.
                float along = Vector2.Dot(cur, dashDir);
                float exit = speed * ExitFraction;
                if (along > exit)
                    VelocityField.SetValue(pv, cur - dashDir * (along - exit));
                EndDash();
                return;
            }
            if (dt <= 0f)
                return; // paused — hold the velocity, wait for play

            // The final substep only covers the distance that's left.
            float step = speed * dt > dashLeft ? dashLeft / dt : speed;
            VelocityField.SetValue(pv, dashDir * step);

            // Hits are tested on the segment this step will cover, from the current position
            // forward.
            Vector2 from = transform.position;
            Contact(from, from + dashDir * step * dt);
            dashLeft -= step * dt;
            // Both counters drop by the scaled step, so a pause freezes the watchdog too.
            dashTimeLeft -= dt;
        }

        /// <summary>Any enemy whose body the travelled path passed within (own radius + theirs + 0.35)
        /// takes the charge damage + launch — once per charge.</summary>
        private void Contact(Vector2 from, Vector2 to)
        {
            // Skipped when there is no player manager or no owning player.
            if (PlayerManager.instance == null || player == null)
                return;
            float ownR = Players.Radius(player);
            // Charge damage is scaled by the Rage Knight multiplier.
            float damage = Mathf.Max(0f, Plugin.CometDamage.Value) * RageKnightEffect.DamageMultiplier(player);
            float shove = Mathf.Max(0f, Plugin.CometLaunch.Value);
            foreach (Player other in PlayerManager.instance.players)
            {
                // Skips dead players and the owner; the next check also skips teammates and
                // inactive players.
                if (other == null || other == player || other.data == null || other.data.dead)
                    continue;
                if (other.teamID == player.teamID || !other.gameObject.activeInHierarchy)
                    continue;
                if (hits.Contains(other.playerID))
                    continue;
                Vector2 c = other.transform.position;
                Vector2 path = to - from;
                // t is the target centre's projection onto the segment, clamped to its ends. For a
                // near-zero segment, t is 0 and the start point is used.
                float t = path.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector2.Dot(c - from, path) / path.sqrMagnitude) : 0f;
                Vector2 nearest = from + path * t;
                // A margin of 0.35 world units beyond both radii counts as contact.
                if ((c - nearest).magnitude > ownR + Players.Radius(other) + 0.35f)
                    continue;

                // Recorded before the block check, so a blocker is also spared for the rest of
                // this charge.
                hits.Add(other.playerID);
                // A block stops both the damage and the launch, but the hit FX still plays.
                bool blocked = other.data.block != null && other.data.block.IsBlocking();
                if (!blocked)
                {
                    HealthHandler hh = other.data.healthHandler;
                    if (hh != null && damage > 0f)
                        hh.CallTakeDamage(dashDir * damage, c, null, player, true);
                    if (shove > 0f)
                        Launch.Send(other, (dashDir + Vector2.up * 0.3f).normalized * shove, 0.6f);
                }
                // The FX sits halfway between the path and the target's centre.
                Vector2 contact = Vector2.Lerp(nearest, c, 0.5f);
                RPCA_CometHit(contact.x, contact.y, dashDir.x, dashDir.y, blocked);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(CometGauntletEffect), nameof(RPCA_CometHit), contact.x, contact.y, dashDir.x, dashDir.y, blocked);

                if (!loggedHit)
                {
                    loggedHit = true;
                    Plugin.Log?.LogInfo($"Comet Gauntlet: first comet hit ({damage:0} damage, blocked {blocked}).");
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly. It removes the map entry only if this instance still owns it,
        /// so it cannot clear a charge that another instance registered for the same velocity.
        /// </summary>
        private void EndDash()
        {
            dashLeft = 0f;
            dashTimeLeft = 0f;
            CometGauntletEffect owner;
            if (dashVel != null && Dashing.TryGetValue(dashVel, out owner) && owner == this)
                Dashing.Remove(dashVel);
            dashVel = null;
        }

        [UnboundRPC]
        public static void RPCA_Comet(int playerID, float dx, float dy, float duration)
        {
            try
            {
                Player p = Players.ById(playerID);
                // Nothing is drawn for a player hidden on this client.
                if (p == null || GhostCloakEffect.IsHiddenHere(p))
                    return;
                // The streak is sized by the player's world scale, floored at 0.6.
                float parent = Mathf.Max(0.6f, Mathf.Abs(p.transform.lossyScale.x));
                // The streak lasts the nominal travel time clamped to 0.05–1 s, plus 0.05 s.
                RazorStreak.Spawn(p.transform, Mathf.Clamp(duration, 0.05f, 1f) + 0.05f, 1.1f * parent, Fire);
                UnlockFx.Flash(p.transform.position, 3f, new Color(1f, 0.92f, 0.70f, 1f), 0.2f, 31);
                UnlockFx.Ring(p.transform.position, 0.3f, 2.2f, Fire, 0.28f, 30);
                Sfx.Play("dive", 0.8f, UnityEngine.Random.Range(1.2f, 1.3f));
                GamefeelManager.GameFeel(new Vector2(dx, dy) * 0.8f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Comet Gauntlet FX failed: " + e.Message); }
        }

        [UnboundRPC]
        public static void RPCA_CometHit(float x, float y, float dx, float dy, bool blocked)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                // Blocked hits get a smaller flash and ring, no star, and a quieter sound.
                UnlockFx.Flash(at, blocked ? 1.8f : 3.2f, new Color(1f, 0.9f, 0.6f, 1f), 0.2f, 31);
                UnlockFx.Ring(at, 0.3f, blocked ? 1.4f : 2.6f, Fire, 0.3f, 30);
                if (!blocked)
                    UnlockFx.Star(at, 2.6f, new Color(1f, 0.8f, 0.35f, 1f), 0.25f);
                Sfx.Play("pulse_blast", blocked ? 0.45f : 0.85f, UnityEngine.Random.Range(1.1f, 1.2f));
                GamefeelManager.GameFeel(new Vector2(dx, dy) * 1.2f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Comet Gauntlet hit FX failed: " + e.Message); }
        }
    }

    // ==================== The Fear Knight (Dread) ==========================
    // A hit on an enemy applies Dread: for a few seconds their bullet damage is cut and their move speed
    // slowed. Extra copies deepen the cut.

    public class FearKnightEffect : StackingEffect
    {
        private static bool logged;

        /// <summary>
        /// The cut is the base cut plus the extra cut × extra, clamped between 0 and the max
        /// setting, which is itself held to 0..0.9. With a base of 0.2, an extra of 0.1 and 2
        /// extras, the cut is 0.4; with a max of 0.3 it becomes 0.3.
        /// </summary>
        internal static float CutFor(int extra)
        {
            return Mathf.Clamp(BooksConfig.DreadDamageCut.Value + Mathf.Max(0f, BooksConfig.DreadExtraCut.Value) * extra, 0f, Mathf.Clamp(BooksConfig.DreadMaxCut.Value, 0f, 0.9f));
        }

        internal void OwnerBulletHit(Player target)
        {
            // Ignores teammates and targets that are blocking, and does nothing while the owner is
            // dead.
            if (player == null || data == null || data.dead || !Books.IsEnemy(player, target)
                || Books.IsBlocking(target))
                return;

            // The duration is held to 0.3–6 s. Slow is a speed multiplier held to 0.2–1.
            float duration = Mathf.Clamp(BooksConfig.DreadSeconds.Value, 0.3f, 6f);
            // The value from Extra(3) is the multiplier for the extra cut.
            float cut = CutFor(Extra(3));
            float slow = Mathf.Clamp(BooksConfig.DreadSlow.Value, 0.2f, 1f);

            // Re-send only when they lose most of the window or the new hit carries a stronger cut,
            // keeping a burst of holes at about one RPC per window.
            BooksDread existing = target.GetComponent<BooksDread>();
            // With a 3 s duration, the hit is skipped while more than 2.5 s remain and the current
            // cut is at least as strong.
            if (existing != null && existing.Remaining > duration - 0.5f && existing.Cut >= cut - 0.001f)
                return;

            // Applied here first, then on the other clients.
            BooksDread.RPCA_BooksDread(target.playerID, duration, cut, slow);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BooksDread), nameof(BooksDread.RPCA_BooksDread), target.playerID, duration, cut, slow);

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"[RR BOOKS] Fear Knight: first dread ({duration:0.#}s, their bullet damage -{cut * 100f:0}%, move speed x{slow:0.##}).");
            }
        }
    }
}
