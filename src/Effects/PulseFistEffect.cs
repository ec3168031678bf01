using System.Collections.Generic;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// The Pulse Fist's charge-and-release gun. Holding fire builds a charge that scales the shot's
    /// damage; the charge state is broadcast to the other players so they can show the glowing orb.
    /// Reaching full charge triggers the CometGauntlet punch on release.
    /// </summary>
    public class PulseFistEffect : MonoBehaviour
    {
        /// <summary>
        /// Set and read outside this file; nothing shown here assigns it.
        /// </summary>
        internal static Gun HandlerGun;

        /// <summary>
        /// One entry per bound gun, mapping it back to the effect that owns it. BindGun overwrites
        /// the entry and UnbindGun removes it only if it still points at this instance, so a newer
        /// owner is not unregistered by an older one.
        /// </summary>
        internal static readonly Dictionary<Gun, PulseFistEffect> ByGun = new Dictionary<Gun, PulseFistEffect>();

        /// <summary>Attack speed the charge time is scaled against.</summary>
        private const float BaseAttackSpeed = 0.3f;

        private Player player;
        private CharacterData data;
        private Gun gun;

        // Charge state.
        private float charge;               // the local owner's hold progress, 0..1
        /// <summary>
        /// Guards SetCharging so an RPC goes out only when the state actually flips, not every
        /// frame.
        /// </summary>
        private bool broadcastCharging;     // last state sent to the others
        private bool remoteCharging;        // what we heard for OTHER players
        /// <summary>
        /// Other machines never receive the owner's charge value, only start and stop, so they
        /// rebuild progress from elapsed time divided by remoteChargeDuration.
        /// </summary>
        private float remoteChargeStart;    // Time.time the remote hold began
        private float remoteChargeDuration = 1f;

        // Fire-time pulse, set once and fading. Visual only.
        private float flash;

        // Whether this component switched the gun's useCharge on.
        private bool forcedCharge;

        // --- visuals: a glowing orb that swells and heats up as it charges ------------------
        private GameObject orb;
        private SpriteRenderer orbRenderer;

        /// <summary>
        /// With no PhotonView the player is treated as local, which covers offline play.
        /// </summary>
        private bool IsLocalOwner =>
            data != null && (data.view == null || data.view.IsMine);

        private static bool Networked =>
            !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        private void Start()
        {
            BindGun();
        }

        private void OnDestroy()
        {
            SetCharging(false);
            UnbindGun();
        }

        private void Update()
        {
            if (data == null) return;
            // The weapon handler can swap its gun at runtime; rebinding moves the orb, the hidden
            // model and the ByGun entry onto the new gun.
            if (data.weaponHandler != null && data.weaponHandler.gun != gun)
            {
                BindGun();
            }
            if (gun == null) return;

            // Charging is this gun's whole premise.
            if (!gun.useCharge)
            {
                // Re-applied every frame in case something else turns useCharge off after binding;
                // forcedCharge records that UnbindGun must undo it.
                gun.useCharge = true;
                forcedCharge = true;
            }

            if (IsLocalOwner)
            {
                UpdateOwnerCharge();
            }
            UpdateOrb();
        }

        private void UpdateOwnerCharge()
        {
            GeneralInput input = data.input;
            if (input == null) return;

            bool shootHeld = input.shootIsPressed;
            // Charge builds only while the gun could actually fire, so holding during a reload or
            // cooldown stores nothing.
            bool canCharge =
                !data.dead &&
                data.isPlaying &&
                !gun.isReloading &&
                gun.IsReady(0f);

            if (shootHeld && canCharge)
            {
                // Rises from 0 to 1 over ChargeDuration seconds; with a 1.5 s duration each frame
                // adds deltaTime / 1.5.
                charge = Mathf.MoveTowards(charge, 1f, TimeHandler.deltaTime / ChargeDuration());
                SetCharging(true);
            }
            else if (!input.shootIsPressed && !input.shootWasReleased)
            {
                // The button is up and was not just released: drop any charge left over.
                charge = 0f;
                SetCharging(false);
            }
            // While shootWasReleased, charge is left for the shot to consume.
        }

        internal float ChargeDuration()
        {
            // Charge time scales with attack speed relative to 0.3, clamped to 0.35 to 2.5 times.
            // For example, attackSpeed 0.6 gives 2x and multiplier 2 halves it, so a base of 1 s
            // stays 1 s.
            float atk = gun != null ? Mathf.Clamp(gun.attackSpeed / BaseAttackSpeed, 0.35f, 2.5f) : 1f;
            float mul = gun != null ? Mathf.Max(0.25f, gun.attackSpeedMultiplier) : 1f;
            // Floored at 0.1 s, which also keeps the division in UpdateOwnerCharge away from zero
            // when the factors shrink it.
            return Mathf.Max(0.1f, Plugin.FistChargeTime.Value * atk / mul
                                   * PulseOverchargeEffect.ChargeTimeFactor(player)
                                   * CometGauntletEffect.ChargeFactor(player));
        }

        /// <summary>Damage multiplier for the current charge level.</summary>
        internal float CurrentDamageMultiplier() =>
            Mathf.Lerp(Plugin.FistMinDamage.Value, Plugin.FistMaxDamage.Value, charge);

        /// <summary>
        /// Inverse of CurrentDamageMultiplier. If FistMinDamage equals FistMaxDamage, InverseLerp
        /// yields 0.
        /// </summary>
        internal static float ChargeFromDamageMultiplier(float damageM) =>
            Mathf.InverseLerp(Plugin.FistMinDamage.Value, Plugin.FistMaxDamage.Value, damageM);

        internal void OnFired()
        {
            // Captured before the reset because the punch check needs the released level.
            float released = charge;
            flash = 1f;
            charge = 0f;
            SetCharging(false);

            // A (nearly) full charge triggers CometGauntlet's punch on the owner's machine.
            if (released >= 0.97f && IsLocalOwner && player != null)
            {
                CometGauntletEffect comet = player.GetComponent<CometGauntletEffect>();
                if (comet != null) comet.OwnerPunch();
            }
        }

        // --- broadcast -------------------------------------------------------------------

        private void SetCharging(bool on)
        {
            if (broadcastCharging == on) return;
            broadcastCharging = on;
            // broadcastCharging is updated before this check, so a state change made offline or by
            // a non-owner is still recorded and not resent later.
            if (!Networked || player == null || !IsLocalOwner) return;
            // The current duration travels with the state so remote orbs grow at the owner's rate.
            NetworkingManager.RPC_Others(typeof(PulseFistEffect), nameof(RPCA_SetCharging), player.playerID, on, ChargeDuration());
        }

        [UnboundRPC]
        public static void RPCA_SetCharging(int playerID, bool on, float duration)
        {
            if (PlayerManager.instance == null) return;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.playerID != playerID) continue;
                PulseFistEffect fist = p.GetComponent<PulseFistEffect>();
                if (fist == null) return;
                // The start time resets only on an off-to-on transition, so a repeated "on" does
                // not restart the remote animation.
                if (on && !fist.remoteCharging) fist.remoteChargeStart = Time.time;
                // An on-to-off change is read as a shot and flashes the orb; no damage is applied
                // here.
                if (!on && fist.remoteCharging) fist.flash = 1f; // fired remotely: visual pulse only
                fist.remoteCharging = on;
                fist.remoteChargeDuration = Mathf.Max(0.1f, duration);
                return;
            }
        }

        private float VisualCharge()
        {
            if (IsLocalOwner) return charge;
            if (!remoteCharging) return 0f;
            return Mathf.Clamp01((Time.time - remoteChargeStart) / remoteChargeDuration);
        }

        // --- gun model & visuals -----------------------------------------------------------

        private void BindGun()
        {
            // Always unbinds first so a previous gun gets back its useCharge, its model and its
            // orb.
            UnbindGun();
            gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (gun == null) return;
            ByGun[gun] = this;
            if (!gun.useCharge)
            {
                gun.useCharge = true;
                forcedCharge = true;
            }
            HideGunModel();
            BuildOrb();
        }

        private void UnbindGun()
        {
            if (gun != null && forcedCharge) gun.useCharge = false;
            forcedCharge = false;
            if (gun != null && ByGun.TryGetValue(gun, out PulseFistEffect bound) && bound == this)
            {
                ByGun.Remove(gun);
            }
            RestoreGunModel();
            if (orb != null) Destroy(orb);
            orb = null;
            orbRenderer = null;
            gun = null;
        }

        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Behaviour> hiddenBehaviours = new List<Behaviour>();

        /// <summary>
        /// Hides the gun's handle and barrel by disabling their renderers and SFPolygons, leaving
        /// the objects themselves active. Only what was enabled is recorded, so it can be restored.
        /// </summary>
        private void HideGunModel()
        {
            // A gun without a "Spring" child has nothing hidden, but the orb is still built.
            Transform spring = gun.transform.Find("Spring");
            if (spring == null) return;
            foreach (string part in new[] { "Handle", "Barrel" })
            {
                Transform t = spring.Find(part);
                if (t == null) continue;
                foreach (Renderer r in t.GetComponentsInChildren<Renderer>(true))
                {
                    // Parts that were already disabled are left off the list, so restoring does
                    // not enable something another system turned off.
                    if (!r.enabled) continue;
                    r.enabled = false;
                    hiddenRenderers.Add(r);
                }
                foreach (SFPolygon poly in t.GetComponentsInChildren<SFPolygon>(true))
                {
                    if (!poly.enabled) continue;
                    poly.enabled = false;
                    hiddenBehaviours.Add(poly);
                }
            }
        }

        private void RestoreGunModel()
        {
            // Null checks cover renderers that were destroyed along with the gun.
            foreach (Renderer r in hiddenRenderers) if (r != null) r.enabled = true;
            foreach (Behaviour b in hiddenBehaviours) if (b != null) b.enabled = true;
            hiddenRenderers.Clear();
            hiddenBehaviours.Clear();
        }

        private void BuildOrb()
        {
            orb = new GameObject("RR_PulseFistOrb");
            orb.layer = gun.gameObject.layer;
            orb.transform.SetParent(gun.transform, false);
            // Sits a little over halfway from the gun's pivot toward the muzzle, measured in
            // gun-local space.
            orb.transform.localPosition = gun.shootPosition != null
                ? gun.transform.InverseTransformPoint(gun.shootPosition.position) * 0.55f
                : Vector3.zero;

            orbRenderer = orb.AddComponent<SpriteRenderer>();
            orbRenderer.sprite = Visuals.GlowSprite;
            orbRenderer.sortingLayerName = "Front";
            orbRenderer.sortingOrder = 10;
            orbRenderer.color = new Color(1f, 0.75f, 0.2f, 0.9f);
            orb.transform.localScale = Vector3.one * 0.4f;
        }

        private void UpdateOrb()
        {
            if (orb == null || orbRenderer == null) return;

            // The orb follows the gun's own visibility and stays hidden while the player is cloaked.
            bool orbVisible = !data.dead && gun.gameObject.activeInHierarchy && !GhostCloakEffect.IsHiddenHere(player);
            // The enabled state is written only on change.
            if (orbRenderer.enabled != orbVisible) orbRenderer.enabled = orbVisible;
            if (!orbVisible) return;

            float vis = VisualCharge();
            flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 4f);

            float size = Mathf.Lerp(0.4f, 1.25f, vis);
            // At full charge the orb wobbles by up to ±8% as a ready cue.
            if (vis >= 0.999f) size *= 1f + 0.08f * Mathf.Sin(Time.time * 35f);
            size *= 1f + flash * 0.6f;
            orb.transform.localScale = Vector3.one * size;

            // Amber building to hot white-gold at the ceiling.
            Color cool = new Color(1f, 0.7f, 0.15f, 0.85f);
            Color hot = new Color(1f, 0.97f, 0.85f, 1f);
            // The flash blends toward white and fades over about 0.25 s (rate 4 per second).
            orbRenderer.color = Color.Lerp(Color.Lerp(cool, hot, vis), Color.white, flash);
        }

    }
}
