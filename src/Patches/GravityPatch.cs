using HarmonyLib;
using RedRisingCards.Effects;

namespace RedRisingCards.Patches
{
    // Suspends gravity while one of this mod's movement effects drives the player:
    // Gravity Boots flight, a Comet Gauntlet dash, a Razor lunge or a Helldiver dash.
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class GravityPatch
    {
        /// <summary>
        /// Returning false skips the game's gravity step for this player during the current physics
        /// step.
        /// </summary>
        static bool Prefix(Gravity __instance)
        {
            GravityBootsEffect boots = __instance.GetComponent<GravityBootsEffect>();
            if (boots != null && boots.Flying)
                return false;
            // The shared set counts are checked first, so the component lookup is skipped while
            // nobody is dashing or lunging.
            if (CometGauntletEffect.Dashing.Count > 0)
            {
                CometGauntletEffect comet = __instance.GetComponent<CometGauntletEffect>();
                if (comet != null && comet.IsDashing)
                    return false;
            }
            if (RazorEffect.Lunging.Count > 0)
            {
                RazorEffect razor = __instance.GetComponent<RazorEffect>();
                if (razor != null && razor.IsLunging)
                    return false;
            }
            HelldiverEffect dive = __instance.GetComponent<HelldiverEffect>();
            return dive == null || !dive.Dashing;
        }
    }
}
