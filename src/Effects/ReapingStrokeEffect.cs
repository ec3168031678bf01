using System;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// The Reaping Stroke: the owner's shot against a target at or below the execute threshold
    /// has its damage multiplied and refunds block time.
    ///
    /// On a hit the effect animates with RazorFx (red slashes) and refunds via the block component.
    /// </summary>
    public class ReapingStrokeEffect : StackingEffect
    {
        private static readonly Color Crimson = new Color(0.95f, 0.08f, 0.12f, 1f);
        private static bool logged = false;

        /// <summary>Bullet hit pipeline hook: scales the shot's damage and triggers the reap
        /// when the target is at or below the execute threshold.</summary>
        internal static bool TryReap(Player owner, Player target, ref float damage)
        {
            if (owner == null || target == null || target.data == null) return false;
            ReapingStrokeEffect inst = owner.GetComponent<ReapingStrokeEffect>();
            if (inst == null) return false;

            // Floors max health at 1 so the ratio never divides by zero; at 30 of 100 health the
            // ratio is 0.3, compared against the threshold clamped to 0..1.
            float max = Mathf.Max(1f, target.data.maxHealth);
            // A ratio exactly equal to the threshold still reaps, so a threshold of 1 reaps every
            // hit and 0 reaps only targets at or below zero health.
            if (target.data.health / max > Mathf.Clamp01(Plugin.ReapThreshold.Value)) return false;

            // The multiplier is floored at 0 so a negative setting cannot flip damage into
            // healing; 20 damage at x2.5 becomes 50.
            damage = damage * Mathf.Max(0f, Plugin.ReapDamage.Value);
            inst.OnReap(target);
            return true;
        }

        private void OnReap(Player target)
        {
            try
            {
                // Refunds block time straight to this player's block cooldown.
                var blk = data != null ? data.block : null;
                float refund = Mathf.Max(0f, Plugin.ReapBlockRefund.Value);
                // Adds straight onto the block counter, so the refund is in the same units as that
                // counter; a zero or negative setting adds nothing.
                if (blk != null && refund > 0f) blk.counter += refund;

                Vector2 pos = target.transform.position;
                // Plays locally first, then sends to everyone else, so the owner sees the cut even
                // offline and is not sent their own copy.
                RPCA_Reap(player.playerID, pos.x, pos.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(ReapingStrokeEffect), nameof(RPCA_Reap), player.playerID, pos.x, pos.y);

                // Static, so only the first reap across all owners and rounds is logged.
                if (!logged)
                {
                    logged = true;
                    Plugin.Log?.LogInfo($"Reaping Stroke: first reaping cut (target at {target.data.health:0}/{target.data.maxHealth:0}, x{Plugin.ReapDamage.Value:0.##}, block refund {refund:0.##}s).");
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("Reaping Stroke failed: " + e.Message);
            }
        }

        /// <summary>Synced cut at the struck player: X slashes + flash + ring + sting + kick.</summary>
        [UnboundRPC]
        public static void RPCA_Reap(int ownerID, float x, float y)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                // The white slashes are 70% of this length (2.24) and staggered by small delays so
                // they land inside the crimson X.
                float len = 3.2f;
                RazorFx.Slash(at, 45f, len, Crimson);
                RazorFx.Slash(at, -45f, len, Crimson, 0.06f);
                RazorFx.Slash(at, 45f, len * 0.7f, Color.white, 0.02f);
                RazorFx.Slash(at, -45f, len * 0.7f, Color.white, 0.08f);
                UnlockFx.Flash(at, 3.0f, new Color(1f, 0.2f, 0.2f, 1f), 0.25f);
                UnlockFx.Ring(at, 0.3f, 2.2f, Crimson, 0.3f);
                Sfx.Play("reap", 0.9f, Random.Range(0.95f, 1.05f));
                GamefeelManager.GameFeel(Vector2.down * 0.8f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Reaping Stroke visuals failed: " + e.Message); }
        }
    }
}
