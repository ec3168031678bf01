using HarmonyLib;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Gravboot Dive flight: ticks the dive of a diving player before each
    /// <c>PlayerVelocity.FixedUpdate</c>.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class BooksDivePatch
    {
        private static bool warned;

        private static void Prefix(PlayerVelocity __instance)
        {
            // Cheap early exit while nobody is diving, since this runs every physics step for
            // every player.
            if (GravbootDiveEffect.Diving.Count == 0 || __instance == null)
            {
                return;
            }

            try
            {
                if (!GravbootDiveEffect.Diving.TryGetValue(__instance, out var fx))
                {
                    return;
                }

                // A null entry is a destroyed effect; it is removed so the player returns to
                // normal movement.
                if (fx == null)
                {
                    GravbootDiveEffect.Diving.Remove(__instance);
                    return;
                }

                fx.TickDive(__instance);
            }
            catch (System.Exception e)
            {
                // Drop the player from the dive set after a failed tick.
                GravbootDiveEffect.Diving.Remove(__instance);
                if (warned)
                {
                    return;
                }

                warned = true;
                Plugin.Log?.LogWarning($"Gravboot Dive failed (further errors hidden): {e}");
            }
        }
    }

    /// <summary>
    /// Skips <c>Gravity.FixedUpdate</c> for players whose dive effect is currently diving.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class BooksDiveGravityPatch
    {
        /// <summary>
        /// Returning false skips the stock gravity step; it runs normally for anyone not mid-dive.
        /// </summary>
        private static bool Prefix(Gravity __instance)
        {
            if (GravbootDiveEffect.Diving.Count == 0 || __instance == null)
            {
                return true;
            }

            var fx = __instance.GetComponent<GravbootDiveEffect>();
            return fx == null || !fx.IsDiving;
        }
    }
}
