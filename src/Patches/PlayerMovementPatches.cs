/*
 * Before each PlayerVelocity physics step, two prefixes look the player up in the static Lunging
 * and Dashing maps kept by the Razor and Comet Gauntlet effects and let the found effect advance
 * its move. The game's own FixedUpdate still runs afterwards, because neither prefix returns a
 * bool.
 */
using HarmonyLib;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    // Razor: while a player is lunging, the lunge drives its velocity each physics step.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class RazorLungePatch
    {
        private static bool warned;

        static void Prefix(PlayerVelocity __instance)
        {
            // Checking the map's count first keeps the usual case, with nobody lunging, to one
            // read per step.
            if (RazorEffect.Lunging.Count == 0 || __instance == null)
                return;
            try
            {
                if (!RazorEffect.Lunging.TryGetValue(__instance, out RazorEffect effect))
                    return;
                // A destroyed effect compares equal to null under Unity's equality, so its stale
                // entry is dropped and the lunge ends.
                if (effect == null)
                {
                    RazorEffect.Lunging.Remove(__instance);
                    return;
                }
                effect.TickLunge(__instance);
            }
            catch (System.Exception e)
            {
                // Any failure removes the entry, so a faulty tick is not retried on every later
                // step; only the first failure is logged.
                RazorEffect.Lunging.Remove(__instance);
                if (warned) return;
                warned = true;
                Plugin.Log?.LogWarning("Razor lunge failed (further errors hidden): " + e);
            }
        }
    }

    // Comet Gauntlet: while a player is dashing, the dash drives its velocity each physics
    // step.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class CometDashPatch
    {
        private static bool warned;

        static void Prefix(PlayerVelocity __instance)
        {
            if (CometGauntletEffect.Dashing.Count == 0 || __instance == null)
                return;
            try
            {
                if (!CometGauntletEffect.Dashing.TryGetValue(__instance, out CometGauntletEffect effect))
                    return;
                if (effect == null)
                {
                    CometGauntletEffect.Dashing.Remove(__instance);
                    return;
                }
                effect.TickDash(__instance);
            }
            catch (System.Exception e)
            {
                // The same rule as the lunge holds here, and this class's own warned flag limits
                // logging to its first dash failure.
                CometGauntletEffect.Dashing.Remove(__instance);
                if (warned) return;
                warned = true;
                Plugin.Log?.LogWarning("Comet Gauntlet dash failed (further errors hidden): " + e);
            }
        }
    }
}
