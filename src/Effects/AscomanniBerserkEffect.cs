/*
 * Runs a per-player berserk buff whose trigger is detected only on the owning machine and then
 * replayed on every machine through a static RPC handler. Update calls WatchHits for the local
 * player; a qualifying hit calls RPCA_BooksBerserk directly and sends it to other clients. The
 * handler locates the player's component and calls Begin. Begin extends the active window, sets
 * the cooldown and calls Apply. Apply multiplies gun, ammo and movement stats and records each
 * factor and target so that Restore can divide them back out. Restore runs when the window
 * expires, on disable, on destroy and on BooksReset.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using RedRisingCards.Util;

namespace RedRisingCards.Effects
{
    // Ascomanni Berserk: when the local player is hit and their health falls to or below the
    // configured fraction, berserk activates for a configured duration (longer with extra
    // copies), broadcast to every other player. While active, fire rate, reload time and
    // move speed are scaled by their configured factors, and a crimson aura and frost
    // particles pulse around the body. A cooldown follows; a new round resets everything.
    public class AscomanniBerserkEffect : StackingEffect, IBooksReset
    {
        /// <summary>
        /// Crimson tint shared by the aura, the start colour of the frost emitter and one of the
        /// activation rings.
        /// </summary>
        internal static readonly Color Blood = new Color(0.85f, 0.08f, 0.1f, 1f);
        internal static readonly Color Frost = new Color(0.82f, 0.94f, 1f, 1f);
        /// <summary>
        /// Static, so only the first Begin of any instance writes the info log.
        /// </summary>
        private static bool logged;

        /// <summary>
        /// A Time.time deadline; 0 (the reset value) makes Active false immediately.
        /// </summary>
        private float activeUntil;
        /// <summary>
        /// Checked by WatchHits only, so an RPC can still start berserk on a remote copy whatever
        /// its own readyAt is.
        /// </summary>
        private float readyAt;         // cooldown after a berserk
        /// <summary>
        /// -1 means no baseline: the next WatchHits only records health and cannot count a hit.
        /// </summary>
        private float lastHealth = -1f;
        /// <summary>
        /// Factor currently multiplied into the stat; 1 means nothing is applied, which is also the
        /// guard that stops Apply stacking a second time.
        /// </summary>
        private float fireApplied = 1f;
        private float reloadApplied = 1f;
        private float speedApplied = 1f;
        /// <summary>
        /// Kept so Restore undoes the change on the same gun and ammo it was applied to, even if
        /// the held gun has since changed.
        /// </summary>
        private Gun gunApplied;
        private GunAmmo ammoApplied;
        private SpriteRenderer aura;
        private ParticleSystem frost;

        internal bool Active => Time.time < activeUntil;

        internal static float DurationFor(int extra)
        {
            // Negative extra seconds count as zero and the total is held between 0.5 and 6; e.g. 3
            // + 1.5 × 2 = 6, and 3 + 1.5 × 3 = 7.5 clamps to 6.
            return Mathf.Clamp(BooksConfig.BerserkSeconds.Value
                               + Mathf.Max(0f, BooksConfig.BerserkExtraSeconds.Value) * extra,
                               0.5f, 6f);
        }

        protected override void Awake()
        {
            base.Awake();
            // Paired with Books.Untrack in OnDestroy.
            Books.Track(this);
        }

        private void Start()
        {
            // Created in Start, so the null checks on aura and frost elsewhere cover frames before
            // Start and after destruction.
            aura = Visuals.MakeWorldSprite("RR_BooksBerserkAura", transform, Visuals.GlowSprite, Blood,
                gameObject.layer, 19);
            // Only the starting size; UpdateVisuals resets it every visible frame.
            aura.transform.localScale = Vector3.one * 2.7f;
            aura.enabled = false;
            frost = Visuals.MakeEmitter(transform, "RR_BooksBerserkFrost", Frost, Blood,
                1.5f, 4f, 0.07f, 0.16f, 0.6f, 35f, 180f);
        }

        /// <summary>
        /// Ensures a disabled component leaves no multiplied stats behind.
        /// </summary>
        private void OnDisable() { Restore(); Hide(); }

        private void OnDestroy()
        {
            Books.Untrack(this);
            Restore();
            if (aura != null)
            {
                UnityEngine.Object.Destroy(aura.gameObject);
            }
            if (frost != null)
            {
                UnityEngine.Object.Destroy(frost.gameObject);
            }
        }

        /// <summary>
        /// Clears the cooldown as well as the active window; lastHealth -1 keeps a health change
        /// across the reset from counting as a hit.
        /// </summary>
        public void BooksReset()
        {
            activeUntil = 0f;
            readyAt = 0f;
            lastHealth = -1f;
            Restore();
            Hide();
        }

        private void Update()
        {
            if (data == null)
            {
                return;
            }
            // Remote copies never detect hits themselves and only start through the RPC.
            if (Players.IsLocal(data))
            {
                WatchHits();
            }
            // Restore is called only while some factor is still applied, not on every inactive
            // frame.
            if (!Active && (fireApplied != 1f || reloadApplied != 1f || speedApplied != 1f))
            {
                // Berserk ran out: undo the stat changes.
                Restore();
            }
            UpdateVisuals();
        }

        // A drop in health since the last frame counts as a hit; berserk starts when a hit
        // leaves the player at or below the configured health fraction and the cooldown is over.
        private void WatchHits()
        {
            float hp = data.health;
            // A drop of more than 0.01 counts as a hit; e.g. 100 → 99.995 does not.
            bool hit = lastHealth >= 0f && hp < lastHealth - 0.01f;
            // Updated before the early returns so the baseline tracks every frame; dead or
            // not-playing sets -1, so a respawn heal followed by damage is not compared with
            // pre-death health.
            lastHealth = data.dead || !data.isPlaying ? -1f : hp;
            if (!hit || data.dead || !data.isPlaying || Time.time < readyAt)
            {
                return;
            }
            // E.g. a fraction of 0.3 and maxHealth 100 triggers at 30 or less; maxHealth below 1
            // is treated as 1.
            if (hp > Mathf.Clamp01(BooksConfig.BerserkHealth.Value) * Mathf.Max(1f, data.maxHealth))
            {
                return;
            }
            float dur = DurationFor(Extra(3));
            // Everywhere, including this machine (a host/offline player runs their own state).
            RPCA_BooksBerserk(player.playerID, dur);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(AscomanniBerserkEffect),
                    nameof(RPCA_BooksBerserk), player.playerID, dur);
            }
            // Runs only on the owner's machine, unlike the stat changes.
            if (BooksConfig.BerserkRefill.Value)
            {
                RefillAmmo();
            }
        }

        // Refill the held gun's ammo.
        private void RefillAmmo()
        {
            Gun gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
            GunAmmo ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
            if (ammo != null)
            {
                ammo.ReloadAmmo(true);
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksBerserk(int playerID, float duration)
        {
            // A missing player, a missing component or a dead player is silently ignored.
            Player owner = Players.ById(playerID);
            AscomanniBerserkEffect be = owner != null
                ? owner.GetComponent<AscomanniBerserkEffect>() : null;
            if (be == null || be.data == null || be.data.dead)
            {
                return;
            }
            try
            {
                // The duration is clamped again on receipt to 0–6, and failures are logged rather
                // than thrown across the RPC.
                be.Begin(Mathf.Clamp(duration, 0f, 6f));
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("Ascomanni Berserk failed: " + e.Message);
            }
        }

        private void Begin(float duration)
        {
            float now = Time.time;
            // Max keeps a shorter new duration from cutting an active berserk short.
            activeUntil = Mathf.Max(activeUntil, now + duration);
            // E.g. now 10, duration 3, cooldown 8 → active until 13 and ready again at 18; the
            // cooldown is never shorter than the duration.
            readyAt = now + Mathf.Max(duration, BooksConfig.BerserkCooldown.Value);
            Apply();
            if (!GhostCloakEffect.IsHiddenHere(player))
            {
                UnlockFx.Ring(transform.position, 0.4f, 3.2f, Blood, 0.35f, 30);
                UnlockFx.Ring(transform.position, 0.2f, 2.2f, Frost, 0.28f, 30);
                UnlockFx.Flash(transform.position, 3.2f, new Color(1f, 0.4f, 0.35f, 1f), 0.2f, 31);
            }
            // Sound plays even when the ring and flash effects are hidden by the cloak.
            Sfx.Play("books_berserk", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo(string.Format(
                    "[RR BOOKS] Ascomanni Berserk: first berserk ({0:0.#}s, fire rate x{1:0.##}, reload x{2:0.##}, speed x{3:0.##}).",
                    duration, fireApplied, reloadApplied, speedApplied));
            }
        }

        private void Apply()
        {
            Gun gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
            // Each stat is applied only if its factor is still 1, so a repeated Begin while active
            // does not compound.
            if (fireApplied == 1f && gun != null)
            {
                float f = Mathf.Clamp(BooksConfig.BerserkFireRate.Value, 1f, 3f);
                if (!Mathf.Approximately(f, 1f))
                {
                    // Dividing attackSpeed by f = 1.5 turns 0.3 into 0.2; Restore multiplies by
                    // 1.5 again.
                    gun.attackSpeed /= f;
                    fireApplied = f;
                    gunApplied = gun;
                }
            }
            if (reloadApplied == 1f && gun != null)
            {
                GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
                float r = Mathf.Clamp(BooksConfig.BerserkReload.Value, 0.1f, 1f);
                // A factor within Approximately of 1 leaves the field at 1, so Restore has nothing
                // to undo.
                if (ammo != null && !Mathf.Approximately(r, 1f))
                {
                    ammo.reloadTimeMultiplier *= r;   // multiplicative: restore by dividing the same factor
                    reloadApplied = r;
                    ammoApplied = ammo;
                }
            }
            if (speedApplied == 1f && data.stats != null)
            {
                float m = Mathf.Clamp(BooksConfig.BerserkMoveSpeed.Value, 0.5f, 3f);
                if (!Mathf.Approximately(m, 1f))
                {
                    // No reference is stored for stats, so Restore divides whatever data.stats is
                    // at that time.
                    data.stats.movementSpeed *= m;
                    speedApplied = m;
                }
            }
        }

        private void Restore()
        {
            if (fireApplied != 1f && gunApplied != null)
            {
                gunApplied.attackSpeed *= fireApplied;
            }
            // Factors reset to 1 even when the target is gone, so no change is undone twice.
            fireApplied = 1f;
            gunApplied = null;
            if (reloadApplied != 1f && ammoApplied != null)
            {
                ammoApplied.reloadTimeMultiplier /= reloadApplied;
            }
            reloadApplied = 1f;
            ammoApplied = null;
            if (speedApplied != 1f && data != null && data.stats != null)
            {
                data.stats.movementSpeed /= speedApplied;
            }
            speedApplied = 1f;
        }

        private void UpdateVisuals()
        {
            // Aura and frost appear only while active, alive, playing and not cloaked from this
            // viewer.
            bool invisible = !Active || data.dead || !data.isPlaying
                             || GhostCloakEffect.IsHiddenHere(player);
            if (invisible)
            {
                Hide();
                return;
            }
            if (aura != null)
            {
                if (!aura.enabled)
                {
                    aura.enabled = true;
                }
                // Pulse swings from 0 to 1 about every 0.45 s (2π / 14), giving a scale of
                // 2.5–2.85 and an alpha of 0.4–0.75.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 14f);
                aura.transform.localScale = Vector3.one * (2.5f + 0.35f * pulse);
                Color c = Blood;
                c.a = 0.4f + 0.35f * pulse;
                aura.color = c;
            }
            if (frost != null && !frost.isPlaying)
            {
                frost.Play(true);
            }
        }

        private void Hide()
        {
            if (aura != null && aura.enabled)
            {
                aura.enabled = false;
            }
            if (frost != null && frost.isPlaying)
            {
                // StopEmitting lets particles already out finish instead of vanishing.
                frost.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
