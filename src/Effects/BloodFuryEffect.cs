using System.Collections.Generic;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// BLOOD FURY — each time you block (off the cooldown), you go into a fury for a short time
    /// (longer with extra copies; extra copies also cut the cooldown, never below 2s). While in it
    /// your movement speed is multiplied by FuryMoveSpeed and your fire rate by FuryFireRate
    /// (through the gun's attackSpeed). A blood-red halo ring and drifting motes show the fury,
    /// hidden by the shared cover check. Speed and fire rate are restored when the fury ends.
    /// </summary>
    public class BloodFuryEffect : StackingEffect
    {
        private static readonly Color FuryColor = new Color(1f, 0.1f, 0.05f, 1f);

        private float activeUntil = -1f;
        private float readyAt = -1f;

        private Block block;
        private float speedApplied = 1f;
        private float fireApplied = 1f;
        private Gun gunApplied;                      // the gun we sped up (null = didn't / restored)

        private SpriteRenderer halo;
        private ParticleSystem blood;

        private static bool logged;

        /// <summary>
        /// A dead or missing player is never active, even before activeUntil passes.
        /// </summary>
        internal bool Active => Time.time < activeUntil && data != null && !data.dead;
        // Per-card knobs: duration never below 0, cooldown never below 2s no matter what stacks.
        internal float Duration => Mathf.Max(0f, Plugin.FuryDuration.Value + Mathf.Max(0f, Plugin.FuryExtraDuration.Value) * Extra());
        /// <summary>
        /// With a cooldown of 6 and a cut of 1 per extra copy, four extra copies would give 2, not
        /// the raw value below that.
        /// </summary>
        internal float Cooldown => Mathf.Max(2f, Plugin.FuryCooldown.Value - Mathf.Max(0f, Plugin.FuryExtraCooldownCut.Value) * Extra());

        internal static bool IsActive(Player p)
        {
            if (p == null) return false;
            var f = p.GetComponent<BloodFuryEffect>();
            return f != null && f.Active;
        }

        // Lobby/yield reset — the next lobby starts with full cooldowns and no leftover fury.
        private static readonly List<BloodFuryEffect> All = new List<BloodFuryEffect>();
        internal static void ResetAll()
        {
            foreach (var f in All)
            {
                if (f == null) continue;
                f.readyAt = -1f;
                f.activeUntil = -1f;
                f.RestoreSpeed();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            block = data != null ? data.block : null;
            All.Add(this);
        }

        private void Start()
        {
            if (block != null) block.BlockAction += OnBlock;
            halo = Visuals.MakeWorldSprite("RR_FuryHalo", transform, Visuals.RingSprite, FuryColor, gameObject.layer, 21);
            halo.transform.localScale = Vector3.one * 2.6f;
            halo.enabled = false;
            blood = Visuals.MakeEmitter(transform, "RR_FuryBlood",
                new Color(1f, 0.15f, 0.05f), new Color(0.6f, 0f, 0f),
                2f, 5f, 0.12f, 0.3f, 0.5f, 45f, 180f);
            if (blood != null)
            {
                var sh = blood.shape;
                sh.shapeType = ParticleSystemShapeType.Circle;
                sh.radius = 0.6f;
            }
        }

        private void OnDisable()
        {
            // Disabling ends the fury at once so nothing carries over while the object is
            // inactive.
            activeUntil = -1f;
            RestoreSpeed();
            Hide();
        }

        private void OnDestroy()
        {
            // The static list would otherwise keep a destroyed effect for ResetAll.
            All.Remove(this);
            if (block != null) block.BlockAction -= OnBlock;
            RestoreSpeed();
            if (halo != null) Destroy(halo.gameObject);
            if (blood != null) Destroy(blood.gameObject);
        }

        // Every block goes into a fury (off the cooldown).
        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (data == null || data.dead || !data.isPlaying) return;
            var now = Time.time;
            if (now < readyAt) return;                  // never below the cooldown

            var d = Duration;
            if (d <= 0f) return;
            activeUntil = now + d;
            // The cooldown runs from the block, so readyAt is at least the fury's end; a new block
            // can never extend or restack a fury still running.
            readyAt = now + Mathf.Max(d, Cooldown);     // next fury no sooner than the cooldown
            ApplySpeed();
            ApplyFireRate();

            if (!GhostCloakEffect.IsHiddenHere(player))
            {
                UnlockFx.Ring(transform.position, 0.4f, 3f, FuryColor, 0.35f, 30);
                UnlockFx.Flash(transform.position, 3f, new Color(1f, 0.35f, 0.25f, 1f), 0.2f, 31);
            }
            Sfx.Play("fury", 0.9f, Random.Range(0.95f, 1.05f));

            // Static flag: one log line per session across all players, not per holder.
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Blood Fury: first fury ({d:0.#}s, speed x{speedApplied:0.##}, fire rate x{fireApplied:0.##}).");
            }
        }

        private void ApplySpeed()
        {
            // speedApplied != 1 means a multiplier is already in place; skipping keeps a second
            // block from compounding it, since RestoreSpeed divides out only one factor.
            if (speedApplied != 1f || data == null || data.stats == null) return;
            var m = Mathf.Clamp(Plugin.FuryMoveSpeed.Value, 0.2f, 5f);   // per-card knob, clamped so a bad value can't stop you
            // A multiplier of 1 records nothing, so RestoreSpeed has nothing to undo.
            if (Mathf.Approximately(m, 1f)) return;
            data.stats.movementSpeed *= m;
            speedApplied = m;
        }
        private void RestoreSpeed()
        {
            // Fire rate is restored together with speed, so every path that ends the fury undoes
            // both.
            RestoreFireRate();
            if (speedApplied == 1f) return;
            // Dividing by the stored factor undoes only this card's change, leaving other changes
            // to movementSpeed made meanwhile in place.
            if (data != null && data.stats != null) data.stats.movementSpeed /= speedApplied;
            speedApplied = 1f;
        }

        // Faster fire: attackSpeed is a per-shot cooldown (lower = faster), so divide it by the
        // multiplier (clamped to 1..3) and remember the gun to undo it on.
        private void ApplyFireRate()
        {
            // Same guard as ApplySpeed: one divide per fury, undone once by RestoreFireRate.
            if (fireApplied != 1f || data == null || data.weaponHandler == null) return;
            var gun = data.weaponHandler.gun;
            var m = Mathf.Clamp(Plugin.FuryFireRate.Value, 1f, 3f);
            if (gun == null || Mathf.Approximately(m, 1f)) return;
            // With attackSpeed 0.3 and a multiplier of 2, the shot cooldown becomes 0.15 while the
            // fury lasts.
            gun.attackSpeed /= m;
            fireApplied = m;
            // The gun is kept so the undo lands on the same gun even if the weapon handler's gun
            // changes during the fury.
            gunApplied = gun;
        }
        private void RestoreFireRate()
        {
            if (fireApplied == 1f) return;
            if (gunApplied != null) gunApplied.attackSpeed *= fireApplied;
            fireApplied = 1f;
            gunApplied = null;
        }

        private void Update()
        {
            var active = Active;

            // Fury over? Put the speed back.
            if (!active && (speedApplied != 1f || fireApplied != 1f)) RestoreSpeed();

            var show = active && !GhostCloakEffect.IsHiddenHere(player);
            if (!show) { Hide(); return; }

            if (halo != null)
            {
                if (!halo.enabled) halo.enabled = true;
                // The pulse runs 0..1, so the halo scale swings 2.4..2.7 and alpha 0.45..0.85.
                var pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 16f);
                halo.transform.localScale = Vector3.one * (2.4f + 0.3f * pulse);
                var c = FuryColor;
                c.a = 0.45f + 0.4f * pulse;
                halo.color = c;
            }
            if (blood != null && !blood.isPlaying) blood.Play(true);
        }

        private void Hide()
        {
            if (halo != null && halo.enabled) halo.enabled = false;
            if (blood != null && blood.isPlaying) blood.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
