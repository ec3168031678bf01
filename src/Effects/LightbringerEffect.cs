using System;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Lightbringer (Helldivers 2 Laser Cannon): when ready, a bullet becomes an empowered lance —
    // bigger, faster, harder hitting — that detonates into a gold light burst where it lands. The
    // lance recharges over time; extra copies recharge faster (never below the floor). The volley
    // guard lets a multishot or shotgun salvo share a single lance charge.
    public class LightbringerEffect : StackingEffect, IBooksReset
    {
        internal static readonly Color Gold = new Color(1f, 0.86f, 0.42f, 1f);
        /// <summary>
        /// Shots within 0.06s of the first lance count as one salvo and share its charge.
        /// </summary>
        private const float VolleyWindow = 0.06f;

        // Whether a lance is charged and ready to fire.
        internal bool Ready = true;

        private float rechargeAt = -1f;
        private float volleyUntil = -1f;
        private int volley;
        private int lastBurstVolley = -1;
        private float flash;
        private SpriteRenderer sun;
        private SpriteRenderer rays;

        private static bool loggedLance;
        private static bool loggedBurst;

        // Seconds one recharge takes with the given number of extra copies (floored at 2.0s).
        internal static float RechargeFor(int extra)
        {
            // Each extra copy cuts the recharge by LanceRechargeCut. With 8s and a cut of 2, three
            // extras give 2s, and four are still 2s.
            return Mathf.Max(2f, BooksConfig.LanceRecharge.Value - Mathf.Max(0f, BooksConfig.LanceRechargeCut.Value) * extra);
        }

        protected override void Awake()
        {
            base.Awake();
            Books.Track(this);
        }

        private void Start()
        {
            this.rays = Visuals.MakeWorldSprite("RR_BooksLanceRays", this.transform, Visuals.StarSprite, Gold, this.gameObject.layer, 24);
            this.rays.transform.localPosition = new Vector3(-0.9f, 1.25f, 0f);
            this.sun = Visuals.MakeWorldSprite("RR_BooksLanceSun", this.transform, Visuals.GlowSprite, new Color(1f, 0.97f, 0.85f, 1f), this.gameObject.layer, 25);
            this.sun.transform.localPosition = new Vector3(-0.9f, 1.25f, 0f);
        }

        private void OnDestroy()
        {
            Books.Untrack(this);
            if (this.sun != null)
            {
                UnityEngine.Object.Destroy(this.sun.gameObject);
            }

            if (this.rays != null)
            {
                UnityEngine.Object.Destroy(this.rays.gameObject);
            }
        }

        public void BooksReset()
        {
            // Resets to charged with no pending recharge, and forgets the last burst volley.
            this.Ready = true;
            this.rechargeAt = -1f;
            this.volleyUntil = -1f;
            this.lastBurstVolley = -1;
        }

        // BooksShots: true when the current bullet rides as the lance. The first bullet of a
        // salvo spends the supply; the rest of the salvo follows it for free. volleyId is non-zero
        // whenever this returns true.
        internal bool TakeLance(out int volleyId)
        {
            float now = Time.time;
            // Inside the window this returns the current volley id with no charge check, so the
            // whole salvo rides together.
            volleyId = this.volley;
            if (now < this.volleyUntil)
            {
                return true;
            }

            if (!this.Ready || this.data == null || this.data.dead)
            {
                return false;
            }

            this.Ready = false;
            // The id only ever increases, so the first lance gets 1 and a finished volley's id is
            // never reused.
            this.volley++;
            volleyId = this.volley;
            this.volleyUntil = now + VolleyWindow;
            // The extra-copy count is read at fire time; copies gained later do not shorten a
            // recharge already running.
            this.rechargeAt = now + RechargeFor(this.Extra(3));
            this.flash = 1f;
            if (!loggedLance && Players.IsLocal(this.data))
            {
                loggedLance = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"[RR BOOKS] Lightbringer: first lance (x{BooksConfig.LanceDamage.Value:0.##} damage, recharge {RechargeFor(this.Extra(3)):0.#}s).");
                }
            }

            return true;
        }

        // BooksShots hook: owner-side, empowers a lanced bullet and tags it for the burst.
        internal void OnBullet(GameObject bullet)
        {
            int volleyId;
            if (bullet == null || !this.TakeLance(out volleyId))
            {
                return;
            }

            BooksShots.Empower(bullet, Mathf.Max(0f, BooksConfig.LanceDamage.Value), Mathf.Clamp(BooksConfig.LanceSpeed.Value, 0.2f, 5f), Mathf.Clamp(BooksConfig.LanceSize.Value, 0f, 2f));
            BooksShotGlow.Attach(bullet, Gold, 1.5f, 22f, true);
            // An existing tag is reused, so a bullet that is lanced again keeps one tag.
            BooksLanceShot tag = bullet.GetComponent<BooksLanceShot>() ?? bullet.AddComponent<BooksLanceShot>();
            tag.Volley = volleyId;
            if (!GhostCloakEffect.IsHiddenHere(this.player))
            {
                UnlockFx.Flash(bullet.transform.position, 2.2f, new Color(1f, 0.95f, 0.8f, 1f), 0.15f, 31);
            }
        }

        // BooksShots hook (landing on the owner's authority): the first lance of a volley to hit
        // detonates a burst at the impact; later lances of the same volley only mark themselves used.
        internal void OwnerLanceHit(BooksLanceShot tag, Vector2 at)
        {
            if (tag == null || tag.Used || this.player == null)
            {
                return;
            }

            // Marked used before the volley check, so a bullet never triggers a second burst.
            tag.Used = true;
            // Shotgun pellets of one lance share a volley; only the first to land detonates.
            if (tag.Volley == this.lastBurstVolley)
            {
                return;
            }

            this.lastBurstVolley = tag.Volley;
            float radius = Mathf.Max(0.3f, BooksConfig.LanceBurstRadius.Value);
            // Damage comes from the owner's multiplier. Radius is at least 0.3 so the burst is
            // never a point.
            float damage = Mathf.Max(0f, BooksConfig.LanceBurstDamage.Value) * RageKnightEffect.DamageMultiplier(this.player);
            int hits = Books.OwnerBlast(this.player, at, radius, damage, Mathf.Max(0f, BooksConfig.LanceBurstLaunch.Value), 0.8f);

            // Run locally, then sent to the others, so every client, the owner included, shows the
            // burst once.
            RPCA_BooksLanceBurst(at.x, at.y, radius);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(LightbringerEffect), nameof(RPCA_BooksLanceBurst), at.x, at.y, radius);
            }

            if (!loggedBurst)
            {
                loggedBurst = true;
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogInfo($"[RR BOOKS] Lightbringer: first light burst ({damage:0} damage, radius {radius:0.#}, {hits} enemies hit).");
                }
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksLanceBurst(float x, float y, float radius)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                UnlockFx.Flash(at, radius * 1.7f, new Color(1f, 0.97f, 0.85f, 1f), 0.22f, 31);
                UnlockFx.Ring(at, 0.3f, radius, Gold, 0.3f, 30);
                UnlockFx.Star(at, radius * 1.2f, Color.white, 0.28f);
                UnlockFx.Star(at, radius * 0.8f, Gold, 0.22f);
                Sfx.Play("books_lance", 0.85f, UnityEngine.Random.Range(0.96f, 1.06f));
                GamefeelManager.GameFeel(Vector2.down * 0.7f);
            }
            catch (Exception e)
            {
                if (Plugin.Log != null)
                {
                    Plugin.Log.LogWarning($"Lightbringer burst FX failed: {e.Message}");
                }
            }
        }

        private void Update()
        {
            // A rechargeAt of -1 means no recharge is pending, which keeps BooksReset from
            // re-arming twice.
            if (!this.Ready && this.rechargeAt > 0f && Time.time >= this.rechargeAt)
            {
                this.Ready = true;
                this.rechargeAt = -1f;
                this.flash = 1f;
            }

            // The flash fades at 3 per second, so a full flash lasts about a third of a second.
            this.flash = Mathf.MoveTowards(this.flash, 0f, Time.deltaTime * 3f);
            bool show = (this.Ready || this.flash > 0f) && this.data != null && !this.data.dead && this.data.isPlaying
                        && !GhostCloakEffect.IsHiddenHere(this.player);
            if (this.sun != null && this.sun.enabled != show)
            {
                this.sun.enabled = show;
            }

            if (this.rays != null && this.rays.enabled != show)
            {
                this.rays.enabled = show;
            }

            if (!show)
            {
                return;
            }

            float pulse = 1f + 0.15f * Mathf.Sin(Time.time * 6f);
            float spike = 1f + this.flash * 1.4f;
            // While recharging, the icon shows only during the flash after firing, then hides.
            float light = this.Ready ? 1f : this.flash;
            if (this.sun != null)
            {
                this.sun.transform.localScale = Vector3.one * 0.75f * pulse * spike;
                Color c = this.sun.color;
                c.a = light;
                this.sun.color = c;
            }

            if (this.rays != null)
            {
                // Spins at 60 degrees per second from the game clock.
                this.rays.transform.localRotation = Quaternion.Euler(0f, 0f, -Time.time * 60f);
                this.rays.transform.localScale = Vector3.one * 1.05f * spike;
                Color c = Gold;
                c.a = 0.9f * light;
                this.rays.color = c;
            }
        }
    }

    // Marks a lance-empowered shot: its landing detonates the light burst.
    public class BooksLanceShot : MonoBehaviour
    {
        internal int Volley;
        internal bool Used;
    }
}
