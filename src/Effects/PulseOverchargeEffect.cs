using System;
using UnboundLib;
using UnboundLib.Networking;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Pulse Overcharge: shortens the Fist's charge time and provides a ring blast that damages
    /// and launches every enemy near the hit point. Extra copies of the card add blast damage.
    /// </summary>
    public class PulseOverchargeEffect : StackingEffect
    {
        internal static readonly Color BlastColor = new Color(1f, 0.8f, 0.25f, 1f);
        private static bool logged;

        /// <summary>
        /// Multiplier for the Fist's charge time while the card is held.
        /// </summary>
        internal static float ChargeTimeFactor(Player p)
        {
            if (p == null) return 1f;
            if (p.GetComponent<PulseOverchargeEffect>() == null) return 1f;
            // Capped at 0.9, so charge time never drops below 10% of normal. For example, a value
            // of 0.3 gives a factor of 0.7.
            return 1f - Mathf.Clamp(Plugin.OverchargeChargeFaster.Value, 0f, 0.9f);
        }

        /// <summary>
        /// Every live, non-blocking enemy whose body comes within the blast radius of the hit point
        /// takes damage and is launched away, with the launch falling off toward the rim.
        /// </summary>
        internal static void Detonate(Player owner, Vector2 at)
        {
            if (owner == null) return;

            float radius = Mathf.Max(0f, Plugin.OverchargeRadius.Value);
            // Copies beyond the first add OverchargeExtraDamage each, counted through ExtraOf with
            // a limit of 3.
            float dmg = Mathf.Max(0f, Plugin.OverchargeDamage.Value)
                      + Mathf.Max(0f, Plugin.OverchargeExtraDamage.Value) * StackingEffect.ExtraOf<PulseOverchargeEffect>(owner, 3);
            float launch = Mathf.Max(0f, Plugin.OverchargeLaunch.Value);

            int hit = 0;
            if (PlayerManager.instance != null && radius > 0f)
            {
                foreach (Player p in PlayerManager.instance.players)
                {
                    if (p == null || p == owner || p.data == null || p.data.dead) continue;
                    if (p.teamID == owner.teamID) continue;
                    if (!p.gameObject.activeInHierarchy) continue;

                    Vector2 pos = p.transform.position;
                    float d = Vector2.Distance(pos, at);
                    // Uses the distance to the body's edge, so a large player is hit even when the
                    // centre is outside the radius.
                    if (d - Players.Radius(p) > radius) continue;
                    // A blocking player takes neither damage nor launch, and is not counted in the
                    // hit total.
                    if (p.data.block != null && p.data.block.IsBlocking()) continue; // blocking avoids the blast

                    hit++;
                    // Launch falls off toward the rim, down to 55 %.
                    float falloff = Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(d / Mathf.Max(0.1f, radius)));
                    Vector2 dir = Launch.AwayAndUp(at, pos, 0.45f);
                    HealthHandler h = p.data.healthHandler;
                    if (h != null && dmg > 0f)
                    {
                        // Runs on the detonating machine for every target in range.
                        h.CallTakeDamage(dir * dmg, pos, null, owner, true);
                    }
                    if (launch > 0f) { Launch.Send(p, dir * launch * falloff, 0.5f); }
                }
            }

            // Plays locally, then is relayed to the others, so each machine shows the effect once.
            RPCA_Blast(at.x, at.y, radius);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PulseOverchargeEffect), nameof(RPCA_Blast),
                    at.x, at.y, radius);
            }
            // Logged once per session to show the blast works, without flooding the log.
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Overcharge: first pulse blast (radius {radius:0.#}, {hit} enemies hit).");
            }
        }

        [UnboundRPC]
        public static void RPCA_Blast(float x, float y, float radius)
        {
            // A failure in the visuals must not break the caller that runs the detonation.
            try
            {
                Vector2 p = new Vector2(x, y);
                UnlockFx.Flash(p, Mathf.Max(2f, radius * 1.3f), new Color(1f, 0.95f, 0.75f, 1f), 0.22f, 31);
                UnlockFx.Ring(p, 0.3f, Mathf.Max(1f, radius), BlastColor, 0.32f, 30);
                UnlockFx.Ring(p, 0.2f, Mathf.Max(0.8f, radius * 0.7f), Color.white, 0.22f, 30);
                Sfx.Play("pulse_blast", 1f, UnityEngine.Random.Range(0.95f, 1.06f));
                GamefeelManager.GameFeel(Vector2.up * 1.2f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Overcharge blast visuals failed: " + e.Message); }
        }
    }
}
