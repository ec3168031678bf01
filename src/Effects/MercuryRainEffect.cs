using System;
using System.Collections;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Mercury Rain: when your bullet lands, a drop pod is called down. Hit an enemy and it homes on
    // them (their latest position until the last moment); hit terrain and the pod lands where
    // the bullet struck. One pod call per cooldown; extra copies shorten the cooldown and add
    // damage. Every client shows the pod, while the blast (and its damage) runs on the owner.
    public class MercuryRainEffect : StackingEffect, IBooksReset
    {
        internal static readonly Color PodFire = new Color(1f, 0.55f, 0.16f, 1f);
        /// <summary>
        /// The last 0.15s of the fall stop tracking, so a target can still dodge the landing spot.
        /// </summary>
        private const float CommitTime = 0.15f;

        private float readyAt;

        // Seconds between pod calls with the given number of extra copies (floored at 2.0s).
        internal static float CooldownFor(int extra)
        {
            return Mathf.Max(2f, BooksConfig.RainCooldown.Value - Mathf.Max(0f, BooksConfig.RainCooldownCut.Value) * extra);
        }

        internal float Cooldown
        {
            get { return CooldownFor(this.Extra(3)); }
        }

        internal float Damage
        {
            get { return (Mathf.Max(0f, BooksConfig.RainDamage.Value) + Mathf.Max(0f, BooksConfig.RainExtraDamage.Value) * this.Extra(3)) * RageKnightEffect.DamageMultiplier(this.player); }
        }

        protected override void Awake()
        {
            base.Awake();
            Books.Track(this);
        }

        private void OnDestroy()
        {
            Books.Untrack(this);
        }

        public void BooksReset()
        {
            this.readyAt = 0f;
            // Stops any pod still in flight, so none lands after the reset.
            this.StopAllCoroutines();
        }

        // BooksShots hook (gated on the owner): call a pod at the impact, aimed at an enemy or at
        // the terrain point.
        internal void OwnerBulletHit(Vector2 point, Player target)
        {
            if (this.data == null || this.data.dead || !this.data.isPlaying || this.player == null)
            {
                return;
            }

            if (Time.time < this.readyAt)
            {
                return;
            }

            // The cooldown starts when the pod is called, not when it lands, and a hit during
            // cooldown calls nothing.
            this.readyAt = Time.time + this.Cooldown;
            // Fall time is kept between 0.2s and 1.5s; the same value goes to every client so the
            // visuals land in time.
            float fall = Mathf.Clamp(BooksConfig.RainFallTime.Value, 0.2f, 1.5f);
            // -1 means a terrain hit; the clients then drop the pod at the fixed point.
            int targetID = target != null ? target.playerID : -1;

            RPCA_BooksPodCall(targetID, point.x, point.y, fall);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(MercuryRainEffect), nameof(RPCA_BooksPodCall), targetID, point.x, point.y, fall);
            }

            this.StartCoroutine(this.Land(target, point, fall));
            if (!loggedCall)
            {
                loggedCall = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"[RR BOOKS] Mercury Rain: first drop pod called (target {(target != null ? "enemy" : "terrain")}, fall {fall:0.##}s, cooldown {this.Cooldown:0.#}s).");
                }
            }
        }

        // Follows an enemy target until the commit window before impact, then blasts.
        private IEnumerator Land(Player target, Vector2 point, float fall)
        {
            Vector2 at = point;
            float t = 0f;
            while (t < fall)
            {
                // Tracking stops if the target is gone or no longer an enemy; the pod then lands
                // at the last position seen.
                if (t < fall - CommitTime && Books.IsEnemy(this.player, target))
                {
                    at = target.transform.position;
                }

                // Uses the game's delta time, so the fall follows its timescale.
                t += TimeHandler.deltaTime;
                yield return null;
            }

            // A dead or removed owner's pod lands with no blast, though clients have already shown
            // it falling.
            if (this.player == null || this.data == null || this.data.dead)
            {
                yield break;
            }

            // At least 0.5 whatever the setting.
            float radius = Mathf.Max(0.5f, BooksConfig.RainRadius.Value);
            // Damage is read at landing, so copies gained during the fall count.
            int hits = Books.OwnerBlast(this.player, at, radius, this.Damage, Mathf.Max(0f, BooksConfig.RainLaunch.Value), 1.4f);
            RPCA_BooksPodImpact(at.x, at.y, radius);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(MercuryRainEffect), nameof(RPCA_BooksPodImpact), at.x, at.y, radius);
            }

            if (!loggedImpact)
            {
                loggedImpact = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"[RR BOOKS] Mercury Rain: first pod impact ({this.Damage:0} damage, radius {radius:0.#}, {hits} enemies hit).");
                }
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksPodCall(int targetID, float x, float y, float fall)
        {
            try
            {
                // Clients track the target themselves with the same commit window, which should
                // end near the owner's landing spot.
                BooksDropPodFx.Spawn(targetID >= 0 ? Players.ById(targetID) : null, new Vector2(x, y), fall, CommitTime);
                Sfx.Play("books_pod_fall", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
            }
            catch (Exception e)
            {
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogWarning($"Mercury Rain pod FX failed: {e.Message}");
                }
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksPodImpact(float x, float y, float radius)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                UnlockFx.Flash(at, radius * 1.6f, new Color(1f, 0.9f, 0.7f, 1f), 0.22f, 31);
                UnlockFx.Ring(at, 0.4f, radius, PodFire, 0.35f, 30);
                UnlockFx.Ring(at, 0.2f, radius * 0.7f, Color.white, 0.25f, 30);
                UnlockFx.Star(at, radius * 0.9f, new Color(1f, 0.75f, 0.35f, 1f), 0.25f);
                Sfx.Play("books_pod_hit", 0.95f, UnityEngine.Random.Range(0.94f, 1.05f));
                GamefeelManager.GameFeel(Vector2.down * 1.4f);
            }
            catch (Exception e)
            {
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogWarning($"Mercury Rain impact FX failed: {e.Message}");
                }
            }
        }

        private static bool loggedCall;
        private static bool loggedImpact;
    }
}
