/*
 * Gives the holder a cloud above its head that charges over MyInterval and, on the owner's
 * machine, strikes the nearest enemy in range once full. The owner applies the damage itself, then
 * runs the strike RPC locally and on other machines, and each machine draws the bolt and resets
 * the cloud's look. Update runs everywhere: only the owner advances charge, while every machine
 * animates puffs and glow from the shown and flash fields. A static list of live instances lets
 * ResetAll clear charge and flash for all of them.
 */
using System.Collections.Generic;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Thunderhead: a thundercloud drifts above the holder and strikes the nearest enemy in range on a steady
    /// cadence with a lightning bolt. Extra copies shorten the interval, down to a 0.5s floor.
    /// </summary>
    public class ThunderheadEffect : StackingEffect
    {
        private static bool logged;
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy; ResetAll walks it and skips null entries.
        /// </summary>
        private static readonly List<ThunderheadEffect> All = new List<ThunderheadEffect>();

        private static readonly Color CloudDark = new Color(0.32f, 0.36f, 0.46f, 1f);
        private static readonly Color CloudLight = new Color(0.62f, 0.68f, 0.8f, 1f);
        private static readonly Color Spark = new Color(0.6f, 0.85f, 1f, 1f);
        private static readonly Vector3[] PuffOffsets = new Vector3[]
        {
            new Vector3(-0.55f, 0f, 0f), new Vector3(0.55f, 0.02f, 0f), new Vector3(0f, 0.22f, 0f),
            new Vector3(-0.25f, -0.12f, 0f), new Vector3(0.28f, -0.1f, 0f)
        };

        private static readonly float[] PuffSizes = new float[]
        {
            1f, 1.05f, 1.25f, 0.9f, 0.85f
        };

        private readonly List<SpriteRenderer> puffs = new List<SpriteRenderer>();
        private SpriteRenderer glow;
        /// <summary>
        /// charge counts seconds toward the next strike and is advanced only on the owner's
        /// machine. shown runs from 0 to 1 after each strike and drives the cloud colour. flash is
        /// a 0-to-1 brightness burst that decays after a strike.
        /// </summary>
        private float charge;
        private float shown = 1f;
        private float flash;

        /// <summary>
        /// The base interval never drops below 0.3 seconds, whatever the config says.
        /// </summary>
        internal static float Interval => Mathf.Max(0.3f, Plugin.ThunderheadInterval.Value);

        /// <summary>
        /// Example: with a 2s interval, a 0.4s cut and Extra(3) giving 2, the result is max(0.5, 2
        /// - 0.8) = 1.2s. The floor is the lesser of the interval and 0.5, so a base interval
        /// already under 0.5 is never shortened.
        /// </summary>
        internal float MyInterval =>
            Mathf.Max(Mathf.Min(Interval, 0.5f), Interval - Mathf.Max(0f, Plugin.ThunderheadExtraIntervalCut.Value) * Extra(3));

        internal static void ResetAll()
        {
            foreach (ThunderheadEffect c in All)
            {
                if (c != null)
                {
                    c.charge = 0f;
                    c.flash = 0f;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void Start()
        {
            glow = Visuals.MakeWorldSprite("RR_ThunderheadGlow", transform, Visuals.GlowSprite, Spark, gameObject.layer, 22);
            glow.transform.localPosition = new Vector3(0f, 2.05f, 0f);
            for (int i = 0; i < PuffOffsets.Length; i++)
            {
                // Puffs 3 and 4 draw one sort order higher, in front of the first three.
                SpriteRenderer puff = Visuals.MakeWorldSprite("RR_ThunderheadPuff", transform, Visuals.GlowSprite, CloudDark, gameObject.layer, 23 + (i >= 3 ? 1 : 0));
                puff.transform.localPosition = new Vector3(0f, 2.1f, 0f) + PuffOffsets[i];
                puffs.Add(puff);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            foreach (SpriteRenderer r in puffs)
            {
                if (r != null)
                {
                    Destroy(r.gameObject);
                }
            }

            if (glow != null)
            {
                Destroy(glow.gameObject);
            }
        }

        /// <summary>
        /// The height scales with the player's vertical scale, matching the puffs, which sit 2.1
        /// local units up as children of this transform.
        /// </summary>
        internal Vector2 CloudPos => (Vector2)transform.position + Vector2.up * (2.1f * Mathf.Abs(transform.lossyScale.y));

        private void Update()
        {
            if (data != null && !data.dead && data.isPlaying && Players.IsLocal(data))
            {
                OwnerTick();
            }

            // Visibility is judged locally, so an owner hidden by a cloak on this machine also has
            // its cloud hidden.
            bool visible = data != null && !data.dead && !GhostCloakEffect.IsHiddenHere(player);
            // flash falls at 4 per second, so a full flash of 1 is gone in 0.25s; shown climbs
            // from 0 to 1 over one interval.
            flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 4f);
            shown = Mathf.MoveTowards(shown, 1f, Time.deltaTime / MyInterval);

            for (int i = 0; i < puffs.Count; i++)
            {
                SpriteRenderer puff = puffs[i];
                if (puff == null)
                {
                    continue;
                }

                if (puff.enabled != visible)
                {
                    puff.enabled = visible;
                }

                if (!visible)
                {
                    continue;
                }

                float bob = 0.05f * Mathf.Sin(Time.time * 1.7f + i * 1.3f);
                float churn = PuffSizes[i] * (1f + 0.05f * Mathf.Sin(Time.time * 2.3f + i));
                puff.transform.localPosition = new Vector3(0f, 2.1f + bob, 0f) + PuffOffsets[i];
                puff.transform.localScale = new Vector3(churn * 1.25f, churn * 0.9f, 1f);
                // The colour goes from light just after a strike to dark when recharged, then
                // towards white by up to 80% during a flash.
                Color c = Color.Lerp(CloudLight, CloudDark, shown);
                c = Color.Lerp(c, Color.white, flash * 0.8f);
                c.a = i >= 3 ? 0.95f : 0.85f;
                puff.color = c;
            }

            if (glow != null)
            {
                if (glow.enabled != visible)
                {
                    glow.enabled = visible;
                }

                if (visible)
                {
                    // When shown is full, the glow flickers fast between 0.35 and 0.65; while
                    // recharging, it stays dim at up to 0.12.
                    float spark = shown >= 0.99f ? (0.35f + 0.3f * Mathf.Abs(Mathf.Sin(Time.time * 23f))) : (0.12f * shown);
                    float a = Mathf.Clamp01(spark + flash);
                    glow.transform.localScale = new Vector3(2.6f + flash, 1.5f + flash * 0.6f, 1f);
                    Color gc = Spark;
                    gc.a = a * 0.8f;
                    glow.color = gc;
                }
            }
        }

        private void OwnerTick()
        {
            float interval = MyInterval;
            // Capping charge at the interval means a cloud with no target waits full and fires on
            // the first frame an enemy enters range.
            charge = Mathf.Min(interval, charge + TimeHandler.deltaTime);
            if (charge < interval || PlayerManager.instance == null)
            {
                return;
            }

            float range = Mathf.Max(0f, Plugin.ThunderheadRange.Value);
            Vector2 cloud = CloudPos;
            Vector2 center = transform.position;

            Player target = null;
            float best = float.MaxValue;
            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == player || other.teamID == player.teamID ||
                    other.data == null || other.data.dead || !other.gameObject.activeInHierarchy ||
                    GhostCloakEffect.IsHiddenHere(other))
                {
                    continue;
                }

                // Distance is measured from the player's position, not the cloud, and the
                // strictly-smaller test keeps the first one found on a tie.
                float dist = Vector2.Distance(other.transform.position, center);
                if (dist <= range && dist < best)
                {
                    best = dist;
                    target = other;
                }
            }

            if (target == null)
            {
                return; // hold the charge until someone enters range
            }

            charge = 0f;
            float damage = Mathf.Max(0f, Plugin.ThunderheadDamage.Value);
            HealthHandler health = target.data.healthHandler;
            Vector2 at = target.transform.position;
            if (health != null && damage > 0f)
            {
                // Damage is applied only here on the owner's machine; the RPC that follows only
                // draws effects.
                health.CallTakeDamage(Vector2.down * damage, at, null, player, true);
            }

            // It is called directly first so the owner sees its own strike; RPC_Others then sends
            // it to the other machines when networked.
            RPCA_Thunderhead(player.playerID, target.playerID, at.x, at.y);
            if (Players.Networked)
            {
                UnboundLib.NetworkingManager.RPC_Others(typeof(ThunderheadEffect), nameof(RPCA_Thunderhead), player.playerID, target.playerID, at.x, at.y);
            }

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Thunderhead: first strike ({damage:0} dmg, target {target.playerID} at {best:0.#} units, cloud {cloud}).");
            }
        }

        /// <summary>Every machine draws the bolt from the cloud to the target, with a flash and a thunder clap.</summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_Thunderhead(int ownerID, int targetID, float tx, float ty)
        {
            try
            {
                Player owner = Players.ById(ownerID);
                if (owner == null)
                {
                    return;
                }

                ThunderheadEffect effect = owner.GetComponent<ThunderheadEffect>();
                Vector2 hit = new Vector2(tx, ty);
                Player target = Players.ById(targetID);
                // Each machine prefers the target's current position as it sees it, and falls back
                // to the sent coordinates when the target is missing or inactive.
                if (target != null && target.gameObject.activeInHierarchy)
                {
                    hit = target.transform.position;
                }

                // Without the effect on the owner, the bolt starts 2.4 units above the owner.
                Vector2 from = effect != null ? effect.CloudPos : (Vector2)owner.transform.position + Vector2.up * 2.4f;
                if (effect != null)
                {
                    effect.flash = 1f;
                    // Resetting shown to 0 makes every machine's cloud turn pale after a strike
                    // and darken again over the next interval.
                    effect.shown = 0f;
                }

                LightningFx.Arc(from, hit, false);
                LightningFx.Arc(from + new Vector2(0.3f, 0f), hit, false);
                UnlockFx.Flash(hit, 2.4f, new Color(0.85f, 0.95f, 1f, 1f), 0.18f, 31);
                Sfx.Play("thunder", 0.55f, UnityEngine.Random.Range(1.15f, 1.3f));
            }
            catch (System.Exception e)
            {
                Plugin.Log?.LogWarning("Thunderhead strike visuals failed: " + e.Message);
            }
        }
    }
}
