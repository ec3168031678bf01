using HarmonyLib;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    // Marks an attack of the handler's own gun so the gun patch can tell it from other attacks.
    [HarmonyPatch(typeof(WeaponHandler), "Attack")]
    internal static class WeaponHandlerAttackPatch
    {
        static bool Prefix(WeaponHandler __instance)
        {
            // Set before the Razor check, so HandlerGun is set even for an attack that is blocked;
            // the Finalizer clears it either way.
            PulseFistEffect.HandlerGun = __instance.gun;
            Gun g = __instance.gun;
            // An active Razor effect on the gun blocks the attack.
            if (g != null && RazorEffect.ByGun.TryGetValue(g, out RazorEffect razor)
                && razor != null && razor.isActiveAndEnabled)
                return false;
            return true;
        }

        /// <summary>
        /// A finalizer runs even when Attack throws or the prefix skips it, so HandlerGun never
        /// outlives this call.
        /// </summary>
        static void Finalizer()
        {
            PulseFistEffect.HandlerGun = null;
        }
    }

    // Pulse Fist: scales the damage of the handler's own, non-forced attacks and lets the
    // effect follow up once the attack has actually fired.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class GunAttackPatch
    {
        private static bool warned;

        static void Prefix(Gun __instance, bool forceAttack, ref float damageM,
            out PulseFistEffect __state)
        {
            __state = null;
            // Forced attacks, and guns other than the one WeaponHandler.Attack is currently
            // firing, keep their damage unchanged.
            if (forceAttack || __instance != PulseFistEffect.HandlerGun)
                return;
            if (!PulseFistEffect.ByGun.TryGetValue(__instance, out PulseFistEffect fist) || fist == null)
                return;
            // damageM is passed by ref, so this changes only the damage of the current attack.
            damageM *= fist.CurrentDamageMultiplier();
            __state = fist;
        }

        static void Postfix(bool __result, PulseFistEffect __state)
        {
            // __result false means the gun did not fire, so OnFired is not called.
            if (__state == null || !__result)
                return;
            try
            {
                __state.OnFired();
            }
            catch (System.Exception e)
            {
                if (warned)
                    return;
                warned = true;
                Plugin.Log?.LogWarning("Pulse Fist shot follow-up failed (further errors hidden): " + e);
            }
        }
    }
}
