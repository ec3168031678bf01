using HarmonyLib;
using RedRisingCards.Effects;

namespace RedRisingCards.Patches
{
    // Skips the player's collision handling while a Helldiver dash is running.
    [HarmonyPatch(typeof(PlayerCollision), "FixedUpdate")]
    internal static class PlayerCollisionPatch
    {
        /// <summary>
        /// Collision handling for this player is skipped for the whole dash.
        /// </summary>
        static bool Prefix(PlayerCollision __instance)
        {
            HelldiverEffect dash = __instance.GetComponent<HelldiverEffect>();
            return dash == null || !dash.Dashing;
        }
    }

    // No damage is taken while a Helldiver dash is running.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class HelldiverImmunityPatch
    {
        /// <summary>
        /// Returning false drops the damage call completely, so nothing else in DoDamage runs.
        /// </summary>
        static bool Prefix(HealthHandler __instance)
        {
            HelldiverEffect dash = __instance.GetComponent<HelldiverEffect>();
            return dash == null || !dash.Dashing;
        }
    }
}
