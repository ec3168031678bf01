/*
 * Runs after each RazorEffect.OwnerSwing. If the same object also carries a RazorLashEffect, it
 * calls that effect's OwnerAfterSwing with the Razor and the swing's aim vector. Exceptions are
 * caught, and only the first is logged.
 */
using HarmonyLib;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Razor Lash: after each owner swing of a Razor, lets the player's Razor Lash effect follow up.
    /// </summary>
    [HarmonyPatch(typeof(RazorEffect), "OwnerSwing")]
    internal static class BooksLashPatch
    {
        /// <summary>
        /// Set once the first failure is logged; later failures are dropped silently.
        /// </summary>
        private static bool warned;

        private static void Postfix(RazorEffect __instance, Vector2 aim)
        {
            if (__instance == null)
            {
                return;
            }

            try
            {
                var lash = __instance.GetComponent<RazorLashEffect>();
                if (lash != null)
                {
                    lash.OwnerAfterSwing(__instance, aim);
                }
            }
            catch (System.Exception e)
            {
                if (warned)
                {
                    return;
                }

                warned = true;
                Plugin.Log?.LogWarning($"Razor Lash failed (further errors hidden): {e}");
            }
        }
    }
}
