using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Peerless Scarred: the next shot is empowered while armed. Consuming it disarms the effect
    /// until a configured cooldown elapses; consumption is sent to the other clients. A star over
    /// the player shows while armed and flashes on recharge.
    /// </summary>
    public class PeerlessScarredEffect : StackingEffect
    {
        /// <summary>
        /// Static registry of live instances so RearmAll can reach every Peerless component.
        /// </summary>
        private static readonly List<PeerlessScarredEffect> All = new List<PeerlessScarredEffect>();

        private SpriteRenderer star;
        private float flash;
        /// <summary>
        /// Static, so the first-recharge message is logged once per process, not once per player.
        /// </summary>
        private static bool loggedRecharge;

        internal float Multiplier => Mathf.Max(1f,
            Plugin.PeerlessMultiplier.Value + Mathf.Max(0f, Plugin.PeerlessExtraCopyMultiplier.Value) * Extra(4));

        /// <summary>Cooldown after the shot; Gilded Seeker multiplies this recharge.</summary>
        internal float RechargeSeconds
        {
            get
            {
                float baseCd = Plugin.PeerlessRecharge.Value;
                // A recharge of zero or less means no cooldown: the effect stays disarmed after
                // use.
                if (baseCd <= 0f) return -1f;
                // Each extra copy shortens the cooldown, but never below the smaller of the base
                // and 1.5 seconds; e.g. base 6, cut 1, two extras gives 4.
                float cooldown = Mathf.Max(
                    Mathf.Min(baseCd, 1.5f),
                    baseCd - Mathf.Max(0f, Plugin.PeerlessExtraCopyRechargeCut.Value) * Extra(4));
                return cooldown * GildedSeekerEffect.RechargeFactor(this);
            }
        }

        internal static void OnEmpoweredHit(Player owner, Player target)
        {
            if (owner == null || target == null) return;
            var seeker = owner.GetComponent<GildedSeekerEffect>();
            // Forwarded only when the owner has a Gilded Seeker component.
            if (seeker != null) GildedSeekerEffect.OnEmpoweredHit(owner, target);
        }

        /// <summary>Re-arms every live Peerless instance and clears any pending cooldown.</summary>
        internal static void RearmAll()
        {
            foreach (var p in All)
            {
                if (p == null) continue;
                p.Armed = true;
                p.rechargeAt = -1f;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void Start()
        {
            star = Util.Visuals.MakeWorldSprite("RR_PeerlessStar", transform, Util.Visuals.StarSprite,
                new Color(1f, 0.82f, 0.30f, 1f), gameObject.layer, 25);
            star.transform.localPosition = new Vector3(0f, 1.45f, 0f);
            star.transform.localScale = Vector3.one * 0.7f;
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (star != null) Destroy(star.gameObject);
        }

        /// <summary>
        /// Consumes the empowered shot locally and, in networked games, tells the other clients
        /// through UnboundLib's RPC.
        /// </summary>
        internal void ConsumeAndBroadcast()
        {
            Consume();
            // Consumes locally first, then tells the other clients; the receiver calls Consume,
            // not ConsumeAndBroadcast, so the message is not sent back.
            if (Util.Players.Networked)
                NetworkingManager.RPC_Others(typeof(PeerlessScarredEffect), nameof(RPCA_Consumed), player.playerID);
        }

        [UnboundRPC]
        public static void RPCA_Consumed(int playerID)
        {
            var owner = Util.Players.ById(playerID);
            var peerless = owner != null ? owner.GetComponent<PeerlessScarredEffect>() : null;
            // Unknown player IDs or players without the effect are ignored.
            if (peerless != null) peerless.Consume();
        }

        private void Consume()
        {
            Armed = false;
            flash = 1f;
            float cd = RechargeSeconds;
            // The cooldown is timed on each client's own clock.
            rechargeAt = cd > 0f ? Time.time + cd : -1f;
        }

        private void Update()
        {
            // rechargeAt above zero means a cooldown is pending; -1 leaves the effect disarmed
            // until RearmAll.
            if (!Armed && rechargeAt > 0f && Time.time >= rechargeAt)
            {
                Armed = true;
                rechargeAt = -1f;
                flash = 1f;
                if (!loggedRecharge)
                {
                    loggedRecharge = true;
                    Plugin.Log?.LogInfo("Peerless Scarred: first recharge.");
                }
            }

            if (star == null) return;
            // A flash fades from 1 to 0 in 0.4 seconds.
            flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 2.5f);

            bool show = (Armed || flash > 0f) && data != null && !data.dead && !GhostCloakEffect.IsHiddenHere(player);
            if (star.enabled != show) star.enabled = show;
            if (!show) return;

            // Slow spin plus a flash-and-fade on each recharge - the "I'm ready again" cue.
            star.transform.localRotation = Quaternion.Euler(0f, 0f, Time.time * 40f);
            float spin = 1f + 0.12f * Mathf.Sin(Time.time * 5f);
            float pop = 1f + flash * 1.5f;
            star.transform.localScale = Vector3.one * 0.7f * spin * pop;
            // While disarmed the star is only visible during the fading flash after consumption.
            Color c = star.color; c.a = Armed ? 1f : flash; star.color = c;
        }

        /// <summary>True while the next shot is empowered.</summary>
        internal bool Armed = true;

        /// <summary>Time.time at which the cooldown elapses, or -1 while none is pending.</summary>
        private float rechargeAt = -1f;
    }
}
