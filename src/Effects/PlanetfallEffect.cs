/*
 * Three components work together here: the Planetfall multipliers and slam fire, the molten pools
 * left where meteors land, and Pulse Armor. While Iron Rain reports a slam, PlanetfallEffect shows
 * flickering fire on the player. Each landing it is told of goes out by RPC to every client, and
 * each client spawns its own MoltenPool; only the copy on the owner's client deals damage.
 * PulseArmorEffect totals the health its owner loses, and only the owner's client decides when it
 * discharges. The discharge RPC then resets the charge on every client and opens an overload
 * window, during which OnBullet strengthens each new bullet through BooksShots.
 */
using System;
using System.Collections.Generic;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Planetfall — applied alongside Iron Rain, which owns the meteorfall itself. This class is its
    // colour: the fire streaming off the player while the slam is in the air, and the molten pool
    // left where it lands.
    public class PlanetfallEffect : StackingEffect
    {
        /// <summary>
        /// Static, so the first-impact message is logged once for the whole process, not once per
        /// player.
        /// </summary>
        private static bool logged;

        internal static readonly Color Molten = new Color(1f, 0.45f, 0.08f, 1f);

        // Speed/Radius/Damage feed Iron Rain; they stay at 1 without this card.
        internal static float SpeedMultiplier(Component c)
        {
            // The config value is clamped, so a setting of 5 gives 3 and 0.5 gives 1; this
            // multiplier can never slow the slam.
            return Has(c) ? Mathf.Clamp(Plugin.PlanetfallSpeed.Value, 1f, 3f) : 1f;
        }

        internal static float RadiusMultiplier(Component c)
        {
            // The radius may shrink to half size at most, or grow up to three times.
            return Has(c) ? Mathf.Clamp(Plugin.PlanetfallRadius.Value, 0.5f, 3f) : 1f;
        }

        internal static float DamageMultiplier(Component c)
        {
            // A value of 0 is allowed here, which leaves the slam with no damage; the cap is five
            // times.
            return Has(c) ? Mathf.Clamp(Plugin.PlanetfallDamage.Value, 0f, 5f) : 1f;
        }

        private static bool Has(Component c)
        {
            // A null component counts as not having the card, so all three multipliers return 1
            // for it.
            return c != null && c.GetComponent<PlanetfallEffect>() != null;
        }

        /// <summary>
        /// Looked up lazily in Update and retried while null, so the fire stays off until an
        /// IronRainEffect is found on the same object.
        /// </summary>
        private IronRainEffect rain;
        private SpriteRenderer fireOuter;
        private SpriteRenderer fireInner;
        private ParticleSystem embers;

        private void Start()
        {
            // Both fire sprites are children of the player and start hidden; Update turns them on
            // and off only when the slam state changes. The core's sort order of 18 draws it above
            // the outer flame at 16.
            fireOuter = Visuals.MakeWorldSprite("RR_PlanetfallFire", transform, Visuals.GlowSprite, Molten, gameObject.layer, 16);
            fireOuter.transform.localPosition = new Vector3(0f, -0.2f, 0f);
            fireOuter.enabled = false;

            fireInner = Visuals.MakeWorldSprite("RR_PlanetfallCore", transform, Visuals.GlowSprite, new Color(1f, 0.9f, 0.55f, 1f), gameObject.layer, 18);
            fireInner.transform.localPosition = new Vector3(0f, -0.45f, 0f);
            fireInner.enabled = false;

            // Orange embers falling past the column — the one bit of motion on top of the sustained
            // columns, so the fire reads as falling rather than resting.
            embers = Visuals.MakeEmitter(transform, "RR_PlanetfallEmbers", new Color(1f, 0.85f, 0.4f), new Color(1f, 0.3f, 0.05f), 4f, 9f, 0.18f, 0.45f, 0.5f, 90f, 25f);
            if (embers != null) embers.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        }

        private void OnDestroy()
        {
            // The null checks cover a component destroyed before its visuals were made.
            if (fireOuter != null) Destroy(fireOuter.gameObject);
            if (fireInner != null) Destroy(fireInner.gameObject);
            if (embers != null) Destroy(embers.gameObject);
        }

        private void Update()
        {
            if (rain == null) rain = GetComponent<IronRainEffect>();

            // The fire needs an active slam, a live player and an owner not hidden by Ghost Cloak
            // on this client.
            bool slamming = rain != null && rain.IsSlamming && data != null && !data.dead && !GhostCloakEffect.IsHiddenHere(player);

            // Stops here if the outer sprite was never created. The code below assumes the inner
            // sprite exists whenever the outer one does.
            if (fireOuter == null) return;

            // Changes are made only on transitions, so Play and Stop run once per slam.
            // StopEmitting lets embers already in the air finish falling.
            if (fireOuter.enabled != slamming)
            {
                fireOuter.enabled = slamming;
                fireInner.enabled = slamming;
                if (embers != null)
                {
                    if (slamming) embers.Play(true);
                    else embers.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }

            if (!slamming) return;

            // A flame, not a ramp: two out-of-phase sines keep it guttering with no noise at all.
            float flicker = 0.8f + 0.2f * Mathf.Sin(Time.time * 41f) + 0.1f * Mathf.Sin(Time.time * 97f);

            // The flicker ranges from 0.5 to 1.1, so the outer flame's width varies between 1.2
            // and 2.64.
            fireOuter.transform.localScale = new Vector3(2.4f * flicker, 3.2f * flicker, 1f);
            fireInner.transform.localScale = new Vector3(1.3f * flicker, 1.7f * flicker, 1f);
            // Only the outer flame's alpha is fixed each frame, at 0.75; the core keeps the colour
            // it was given at creation.
            Color c = Molten;
            c.a = 0.75f;
            fireOuter.color = c;
        }

        // Iron Rain's slam calls down to here: @center is where a meteor has landed.
        internal void OwnerLanded(Vector2 center)
        {
            if (player == null) return;

            // A radius or duration clamped to 0 still plays the impact ring, flash and sound in
            // RPCA_Molten, but no pool is spawned.
            float radius = Mathf.Clamp(Plugin.PlanetfallPoolRadius.Value, 0f, 12f);
            float seconds = Mathf.Clamp(Plugin.PlanetfallPoolSeconds.Value, 0f, 10f);

            // Runs locally first and is then sent to the other clients, so every client, this one
            // included, plays the impact and spawns its own copy of the pool.
            RPCA_Molten(player.playerID, center.x, center.y, radius, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PlanetfallEffect), nameof(RPCA_Molten), player.playerID, center.x, center.y, radius, seconds);

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Planetfall: first meteor impact (pool radius {radius:0.#}, {seconds:0.#}s, {Plugin.PlanetfallPoolDps.Value:0}/s).");
            }
        }

        [UnboundRPC]
        public static void RPCA_Molten(int playerID, float x, float y, float radius, float seconds)
        {
            try
            {
                Player owner = Players.ById(playerID);
                if (owner == null) return;

                Vector2 c = new Vector2(x, y);

                // The ring's radius is at least 1; a pool radius of 3 gives 5.7.
                UnlockFx.Ring(c, 0.6f, Mathf.Max(1f, radius * 1.9f), new Color(1f, 0.6f, 0.2f, 1f), 0.55f, 30);
                UnlockFx.Flash(c, 4.5f, new Color(1f, 0.7f, 0.3f, 1f), 0.3f, 31);
                Sfx.Play("meteor", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));

                // isOwner is true only on the client where the owner is local, so only that copy
                // of the pool deals damage.
                if (radius > 0f && seconds > 0f) MoltenPool.Spawn(owner, c, radius, seconds, Players.IsLocal(owner.data));
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("Planetfall pool failed: " + ex.Message);
            }
        }
    }

    // The molten ground left where a meteor struck: a glowing disc and a burn for anyone standing in
    // it, both gone seconds later.
    public class MoltenPool : MonoBehaviour
    {
        /// <summary>
        /// The burn is applied in 0.25 s steps.
        /// </summary>
        private const float Tick = 0.25f;

        /// <summary>
        /// A static list of live pools; OnDestroy removes each pool from it, and ClearAll empties
        /// it.
        /// </summary>
        private static readonly List<MoltenPool> All = new List<MoltenPool>();

        internal static void Spawn(Player owner, Vector2 at, float radius, float seconds, bool isOwner)
        {
            GameObject go = new GameObject("RR_MoltenPool");
            go.transform.position = new Vector3(at.x, at.y, 0f);

            MoltenPool pool = go.AddComponent<MoltenPool>();
            pool.owner = owner;
            pool.isOwner = isOwner;
            pool.at = at;
            pool.radius = radius;
            pool.life = seconds;
            // The timer starts at one full tick, so the first burn lands 0.25 s after the pool
            // spawns.
            pool.tickTimer = Tick;

            pool.glow = Visuals.MakeWorldSprite("RR_MoltenGlow", go.transform, Visuals.GlowSprite, PlanetfallEffect.Molten, 0, 9);
            pool.core = Visuals.MakeWorldSprite("RR_MoltenCore", go.transform, Visuals.GlowSprite, new Color(1f, 0.85f, 0.4f, 1f), 0, 10);

            All.Add(pool);
        }

        internal static void ClearAll()
        {
            // The loop runs over a copy so the list can change underneath it. Destroy is deferred,
            // so OnDestroy later removes entries that All.Clear has already dropped.
            foreach (MoltenPool pool in All.ToArray())
            {
                if (pool != null) Destroy(pool.gameObject);
            }
            All.Clear();
        }

        private Player owner;
        private bool isOwner;
        private Vector2 at;
        private float radius;
        private float life;
        private float age;
        private float tickTimer;
        private float bubbleTimer;
        private SpriteRenderer glow;
        private SpriteRenderer core;

        private void Update()
        {
            age += Time.deltaTime;

            // The pool removes itself once its age reaches its lifetime; a duration of 0 ends it
            // on its first frame.
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }

            // Fade in quickly and out over the tail — the molten rock hardens rather than winks out.
            float alpha = Mathf.Clamp01((life - age) / 0.6f) * Mathf.Clamp01(age / 0.15f);

            // The glow breathes, the core flickers.
            float pulse = 1f + 0.06f * Mathf.Sin(age * 9f) + 0.04f * Mathf.Sin(age * 23f);

            // The sprites are flattened to lie on the ground: a radius of 2 gives a 4.8 by 2 glow
            // and a 2.6 by 0.9 core.
            glow.transform.localScale = new Vector3(radius * 2.4f * pulse, radius * 1.0f * pulse, 1f);
            core.transform.localScale = new Vector3(radius * 1.3f * pulse, radius * 0.45f * pulse, 1f);

            Color c = PlanetfallEffect.Molten;
            c.a = 0.8f * alpha;
            glow.color = c;
            core.color = new Color(1f, 0.85f, 0.4f, 0.85f * alpha);

            bubbleTimer -= Time.deltaTime;
            // A bubble flash appears every 0.12 s at a random point. It stays within 85% of the
            // radius sideways and from 0.2 below to 0.3 above the centre.
            if (bubbleTimer <= 0f)
            {
                bubbleTimer = 0.12f;
                UnlockFx.Flash(at + new Vector2(UnityEngine.Random.Range(-radius, radius) * 0.85f, UnityEngine.Random.Range(-0.2f, 0.3f)), UnityEngine.Random.Range(0.4f, 0.8f), new Color(1f, UnityEngine.Random.Range(0.5f, 0.85f), 0.2f, 1f), 0.35f, 31);
            }

            // Only the owner's client deals the burn; the owner and their team are spared.
            if (isOwner) Burn();
        }

        private void Burn()
        {
            tickTimer -= Time.deltaTime;
            if (tickTimer > 0f) return;
            // Adding Tick rather than resetting the timer keeps the average rate after a long
            // frame, at most one tick per frame, with the rest caught up on later frames.
            tickTimer += Tick;

            if (owner == null || PlayerManager.instance == null) return;

            // Damage per tick is a quarter of the DPS; 20/s gives 5 per tick. A DPS of 0 or less
            // deals nothing.
            float damage = Mathf.Max(0f, Plugin.PlanetfallPoolDps.Value) * Tick;
            if (damage <= 0f) return;

            foreach (Player other in PlayerManager.instance.players)
            {
                // The owner, dead or missing players, teammates and inactive players are all
                // skipped.
                if (other == null || other == owner || other.data == null || other.data.dead) continue;
                if (other.teamID == owner.teamID) continue;
                if (!other.gameObject.activeInHierarchy) continue;

                Vector2 p = other.transform.position;

                // Within the disc's footprint on the ground plane (~1:2.5 perspective squash).
                if (Mathf.Abs(p.x - at.x) > radius + Players.Radius(other) * 0.5f) continue;
                if (p.y < at.y - radius * 0.5f || p.y > at.y + radius * 0.5f + Players.Radius(other) * 1.5f) continue;

                HealthHandler health = other.data.healthHandler;
                // The damage is passed as an upward vector whose length is the tick's damage, and
                // it is credited to the pool's owner.
                if (health != null) health.CallTakeDamage(Vector2.up * damage, p, null, owner, true);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }
    }

    // Books — Pulse Armor. Counts the damage its owner takes; once that passes a share of max health
    // it discharges a nova around them and overloads their shots for a few seconds. Each extra stack
    // cuts the share needed, down to a floor.
    public class PulseArmorEffect : StackingEffect, IBooksReset
    {
        /// <summary>
        /// Static flags, so each first-time message is logged once per process.
        /// </summary>
        private static bool loggedDischarge;
        private static bool loggedShot;

        internal static readonly Color Cyan = new Color(0.42f, 0.9f, 1f, 1f);

        // Share of max health that has to be taken before a discharge.
        internal static float ChargeFractionFor(int extra)
        {
            // A negative cut counts as 0. With a fraction of 0.5 and a cut of 0.1, 2 extra stacks
            // need 0.3 of max health, and 5 extra stacks hit the 0.15 floor.
            return Mathf.Clamp(BooksConfig.PulseChargeFraction.Value - Mathf.Max(0f, BooksConfig.PulseChargeCut.Value) * extra, 0.15f, 1f);
        }

        /// <summary>
        /// True only until overloadUntil; RPCA_BooksPulse sets it and BooksReset clears it.
        /// </summary>
        internal bool Overloaded
        {
            get { return Time.time < overloadUntil; }
        }

        private float taken;
        private float overloadUntil;
        private SpriteRenderer chargeRing;
        private SpriteRenderer overloadGlow;
        private ParticleSystem crackle;

        protected override void Awake()
        {
            base.Awake();
            // Registered with Books here and unregistered in OnDestroy.
            Books.Track(this);
        }

        private void Start()
        {
            chargeRing = Visuals.MakeWorldSprite("RR_BooksPulseRing", transform, Visuals.RingSprite, Cyan, gameObject.layer, 21);
            chargeRing.transform.localScale = Vector3.one * 2.3f;
            chargeRing.enabled = false;

            overloadGlow = Visuals.MakeWorldSprite("RR_BooksPulseGlow", transform, Visuals.GlowSprite, Cyan, gameObject.layer, 20);
            overloadGlow.transform.localScale = Vector3.one * 2.8f;
            overloadGlow.enabled = false;

            crackle = Visuals.MakeEmitter(transform, "RR_BooksPulseCrackle", Cyan, Color.white, 2f, 5f, 0.06f, 0.14f, 0.3f, 40f, 180f);
        }

        private void OnDisable()
        {
            // Hides the ring, halo and crackle whenever the player object is disabled.
            Hide();
        }

        private void OnDestroy()
        {
            Books.Untrack(this);
            if (chargeRing != null) Destroy(chargeRing.gameObject);
            if (overloadGlow != null) Destroy(overloadGlow.gameObject);
            if (crackle != null) Destroy(crackle.gameObject);
        }

        public void BooksReset()
        {
            // Setting lastHealth to −1 makes TrackDamage take a fresh baseline, so health changes
            // across the reset aren't counted as damage. A lastDischarge of −99 lets the
            // minimum-gap check pass at once.
            taken = 0f;
            lastHealth = -1f;
            overloadUntil = 0f;
            lastDischarge = -99f;
        }

        private void Update()
        {
            if (data == null) return;

            // Runs on every client, so each client builds its own total for the charge ring.
            TrackDamage();

            // The discharge decision is this client's, for this client's own body — same shape as
            // LastStand's lethal check. Remote clients ride in on the RPC.
            if (Players.IsLocal(data) && !data.dead && data.isPlaying && taken >= ChargeFractionFor(Extra(3)) * Mathf.Max(1f, data.maxHealth) && Time.time - lastDischarge >= Mathf.Max(0.5f, BooksConfig.PulseMinGap.Value))
            {
                OwnerDischarge();
            }

            UpdateVisuals();
        }

        /// <summary>
        /// −1 marks that no health baseline has been taken yet.
        /// </summary>
        private float lastHealth = -1f;
        private float lastDischarge = -99f;

        // The shield is damage watched, not a health consumer.
        private void TrackDamage()
        {
            float h = data.health;
            // While dead or out of play, the baseline follows health without counting anything.
            // Healing only raises the baseline: 100→70 adds 30, 70→90 adds nothing, and 90→80 adds
            // 10.
            if (lastHealth < 0f || data.dead || !data.isPlaying)
            {
                lastHealth = h;
                return;
            }
            if (h < lastHealth) taken += lastHealth - h;
            lastHealth = h;
        }

        // The discharge: a nova around the player and the window where their shots land hard.
        private void OwnerDischarge()
        {
            float seconds = Mathf.Clamp(BooksConfig.PulseOverloadSeconds.Value, 0.5f, 6f);

            // The RPC is called locally first, which resets taken on this client, so the next
            // frame cannot discharge again.
            RPCA_BooksPulse(player.playerID, seconds);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(PulseArmorEffect), nameof(RPCA_BooksPulse), player.playerID, seconds);

            // Nova damage is scaled by the Rage Knight multiplier. The blast itself is run only
            // from the owner's client.
            float damage = Mathf.Max(0f, BooksConfig.PulseNovaDamage.Value) * RageKnightEffect.DamageMultiplier(player);
            float radius = Mathf.Max(0.5f, BooksConfig.PulseNovaRadius.Value);
            // The count of enemies hit is used only in the log message.
            int hit = Books.OwnerBlast(player, transform.position, radius, damage, Mathf.Max(0f, BooksConfig.PulseNovaLaunch.Value), 1.1f);

            if (!loggedDischarge)
            {
                loggedDischarge = true;
                Plugin.Log?.LogInfo($"[RR BOOKS] PulseArmor Overload: first discharge (nova {damage:0} damage, {hit} enemies hit, {seconds:0.#}s overload).");
            }
        }

        [UnboundRPC]
        public static void RPCA_BooksPulse(int playerID, float seconds)
        {
            Player owner = Players.ById(playerID);
            PulseArmorEffect fx = owner != null ? owner.GetComponent<PulseArmorEffect>() : null;
            if (fx == null) return;

            // Reset on every client, the owner included, so each view of the charge starts over.
            fx.taken = 0f;
            // Recording the time on every client keeps the minimum gap the same on each of them.
            fx.lastDischarge = Time.time;
            fx.overloadUntil = Time.time + Mathf.Clamp(seconds, 0f, 6f);

            try
            {
                // Checked after the state is reset, so a cloaked owner still gets the overload,
                // just without the visible burst.
                if (GhostCloakEffect.IsHiddenHere(owner)) return;

                Vector2 at = owner.transform.position;
                float radius = Mathf.Max(0.5f, BooksConfig.PulseNovaRadius.Value);

                UnlockFx.Flash(at, radius * 1.3f, new Color(0.85f, 0.98f, 1f, 1f), 0.2f, 31);
                UnlockFx.Ring(at, 0.5f, radius, PulseArmorEffect.Cyan, 0.32f, 30);
                UnlockFx.Ring(at, 0.3f, radius * 0.75f, Color.white, 0.24f, 30);
                Sfx.Play("books_overload", 0.9f, UnityEngine.Random.Range(0.96f, 1.05f));
                GamefeelManager.GameFeel(Vector2.up * 0.9f);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("PulseArmor Overload FX failed: " + e.Message);
            }
        }

        // Called when one of the owner's bullets leaves the muzzle during the overload window.
        // Layers a harder hit, a faster flight, a wider trail and a glow.
        internal void OnBullet(GameObject bullet)
        {
            // Bullets fired outside the overload window are left unchanged.
            if (!Overloaded || bullet == null) return;

            // The damage multiplier is at least 0, the speed is clamped to 0.2–4, and the size of
            // 0–2 is added to the trail's width.
            BooksShots.Empower(bullet,
                Mathf.Max(0f, BooksConfig.PulseShotDamage.Value),
                Mathf.Clamp(BooksConfig.PulseShotSpeed.Value, 0.2f, 4f),
                Mathf.Clamp(BooksConfig.PulseShotSize.Value, 0f, 2f));
            BooksShotGlow.Attach(bullet, Cyan, 1.1f, 34f, false);

            if (!loggedShot && Players.IsLocal(data))
            {
                loggedShot = true;
                Plugin.Log?.LogInfo($"[RR BOOKS] PulseArmor Overload: first overloaded shot (x{BooksConfig.PulseShotDamage.Value:0.##} damage).");
            }
        }

        // ---------------- visuals ----------------
        private void UpdateVisuals()
        {
            bool alive = !data.dead && data.isPlaying && !GhostCloakEffect.IsHiddenHere(player);
            if (!alive)
            {
                Hide();
                return;
            }

            // The same threshold as the discharge check in Update, so the ring is full right when
            // a discharge is due.
            float required = ChargeFractionFor(Extra(3)) * Mathf.Max(1f, data.maxHealth);
            float charge = Mathf.Clamp01(taken / required);

            // The swelling ring — only while charging and not during the overload window itself.
            if (chargeRing != null)
            {
                // Above 5% charge, the ring's alpha and pulse rate rise as it fills, while it
                // shrinks from 2.6 to 2.2. At half charge, the alpha swings between 0.315 and
                // 0.425 at 11 rad/s, and the scale is 2.4.
                bool show = charge > 0.05f && !Overloaded;
                if (chargeRing.enabled != show) chargeRing.enabled = show;
                if (show)
                {
                    Color c = Cyan;
                    c.a = 0.15f + 0.55f * charge * (0.8f + 0.2f * Mathf.Sin(Time.time * (6f + 10f * charge)));
                    chargeRing.color = c;
                    chargeRing.transform.localScale = Vector3.one * (2.6f - 0.4f * charge);
                }
            }

            // Overload window — fluttering halo, faster crackle.
            bool over = Overloaded;
            if (overloadGlow != null)
            {
                if (overloadGlow.enabled != over) overloadGlow.enabled = over;
                if (over)
                {
                    // f swings from 0 to 1 at 18 rad/s, so the halo's alpha runs from 0.35 to 0.65
                    // and its scale from 2.6 to 3.0.
                    float f = 0.5f + 0.5f * Mathf.Sin(Time.time * 18f);
                    Color c = Cyan;
                    c.a = 0.35f + 0.3f * f;
                    overloadGlow.color = c;
                    overloadGlow.transform.localScale = Vector3.one * (2.6f + 0.4f * f);
                }
            }

            if (crackle != null)
            {
                // Play and Stop run only when the overload state and the playing state differ, so
                // neither is called every frame.
                if (over && !crackle.isPlaying) crackle.Play(true);
                else if (!over && crackle.isPlaying) crackle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        private void Hide()
        {
            // Each piece is checked first, so Hide is cheap to call every frame while the player
            // is dead or hidden.
            if (chargeRing != null && chargeRing.enabled) chargeRing.enabled = false;
            if (overloadGlow != null && overloadGlow.enabled) overloadGlow.enabled = false;
            if (crackle != null && crackle.isPlaying) crackle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
