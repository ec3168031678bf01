using System;
using System.Reflection;
using HarmonyLib;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Launches: one call, the target's own machine sets its own locally simulated velocity and grants flight.
    /// Blocking targets are exempt.
    /// </summary>
    public static class Launch
    {
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        private static bool warned;

        /// <summary>
        /// Sets the target's velocity to <paramref name="v"/> plus up to 10 of its current speed along the push
        /// direction, and grants up to <paramref name="flying"/> seconds of flight.
        /// </summary>
        internal static void Send(Player target, Vector2 v, float flying)
        {
            // Pushes below 0.1 units per second are dropped.
            if (target == null || v.sqrMagnitude < 0.01f)
            {
                return;
            }

            // Every machine runs the RPC, but only the target's own machine acts on it, since it
            // owns that velocity.
            RPCA_Launch(target.playerID, v.x, v.y, flying);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(Launch), nameof(RPCA_Launch), target.playerID, v.x, v.y, flying);
            }
        }

        [UnboundRPC]
        public static void RPCA_Launch(int playerID, float vx, float vy, float flying)
        {
            Player target = Players.ById(playerID);
            // Only the machine that simulates the target applies the launch, or the velocity would
            // be overwritten or applied twice.
            if (target == null || target.data == null || target.data.dead || !Players.IsLocal(target.data))
            {
                return;
            }

            if (target.data.block != null && target.data.block.IsBlocking())
            {
                return; // blocking targets are not launched
            }

            try
            {
                if (VelocityField != null && target.data.playerVel != null)
                {
                    Vector2 current = (Vector2)VelocityField.GetValue(target.data.playerVel);
                    Vector2 impulse = new Vector2(vx, vy);
                    // Keep up to 10 of the existing speed along the push, on top of the full launch.
                    float along = Mathf.Max(0f, Vector2.Dot(current, impulse.normalized));
                    VelocityField.SetValue(target.data.playerVel, impulse + impulse.normalized * Mathf.Min(along, 10f));
                }

                if (target.data.healthHandler != null)
                {
                    // Flight time is capped at 2s and never shortens a longer flight already
                    // running.
                    target.data.healthHandler.flyingFor = Mathf.Max(target.data.healthHandler.flyingFor, Mathf.Clamp(flying, 0f, 2f));
                }
            }
            catch (Exception e)
            {
                // Only the first failure is logged, so repeated launches don't flood the log.
                if (warned)
                {
                    return;
                }

                warned = true;
                Plugin.Log?.LogWarning($"Launch failed (further errors hidden): {e.Message}");
            }
        }

        /// <summary>Direction helper: away from <paramref name="center"/> towards <paramref name="targetPos"/>, with an upward bias.</summary>
        internal static Vector2 AwayAndUp(Vector2 center, Vector2 targetPos, float up)
        {
            Vector2 away = targetPos - center;
            // A target on the center falls back to straight up, avoiding a zero vector.
            away = away.sqrMagnitude > 0.0001f ? away.normalized : Vector2.up;
            // Given up = 1, a target due right goes out at 45 degrees.
            return (away + Vector2.up * up).normalized;
        }
    }
}
