/*
 * Runs after Gun.ApplyProjectileStats for each projectile object the gun sets up. It multiplies
 * the object's ProjectileHit damage by BooksDread.DamageFactor for the firing player. It then
 * passes the object to that player's PulseArmorEffect and LightbringerEffect when they are
 * present. The scaling comes first, so both effects receive the bullet with its damage already
 * scaled.
 */
using HarmonyLib;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Books bullet setup, once per fired bullet: scales the bullet's damage by the
    /// dread factor, then lets PulseArmor and Lightbringer see the bullet.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class BooksBulletPatch
    {
        /// <summary>
        /// Set by the first caught exception; later failures return silently, so a per-bullet error
        /// is logged once.
        /// </summary>
        private static bool warned;

        private static void Postfix(Gun __instance, GameObject obj)
        {
            var player = __instance == null ? null : __instance.player;
            if (obj == null || player == null)
            {
                return;
            }

            try
            {
                float factor = BooksDread.DamageFactor(player);
                // A factor of exactly 1 skips the component lookup; e.g. a factor of 0.8 turns 50
                // damage into 40.
                if (factor != 1f)
                {
                    var hit = obj.GetComponent<ProjectileHit>();
                    if (hit != null)
                    {
                        hit.damage *= factor;
                    }
                }

                var pulse = player.GetComponent<PulseArmorEffect>();
                if (pulse != null)
                {
                    pulse.OnBullet(obj);
                }

                var lb = player.GetComponent<LightbringerEffect>();
                if (lb != null)
                {
                    lb.OnBullet(obj);
                }
            }
            catch (System.Exception e)
            {
                if (warned)
                {
                    return;
                }

                warned = true;
                Plugin.Log?.LogWarning($"Books bullet setup (Fear Knight / PulseArmor / Lightbringer) failed (further errors hidden): {e}");
            }
        }
    }
}
