/*
 * Two prefixes on ProjectileHit.RPCA_DoHit act only where the projectile is controlled, the hit
 * was not blocked and the view ID resolves to a Player who is a live, non-blocking enemy of the
 * firer. The Peerless/Ambush patch multiplies dealDamageMultiplierr before the hit runs, carries
 * the old value to its postfix through __state and writes it back afterwards. The Storm Knight
 * patch leaves damage alone and only reports qualifying hits to the firer's effect.
 */
using HarmonyLib;
using Photon.Pun;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    // Peerless / Ambush: multiplies the damage of a hit on a live, non-blocking enemy
    // player when the firer's Peerless effect is armed or the projectile carries an unused
    // Ambush shot. The projectile's damage multiplier is restored after the hit.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class ProjectileHitPatch
    {
        private static bool warned;

        static void Prefix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint,
            int viewID, bool wasBlocked, out float __state)
        {
            // __state is an out parameter and must be set on every path; 0 tells the postfix that
            // nothing was boosted.
            __state = 0f;
            if (!___hasControl || wasBlocked || viewID == -1 || __instance == null)
                return;
            try
            {
                // The catch keeps a bonus failure from escaping into the hit itself, and the flag
                // limits logging to the first failure.
                Boost(__instance, hitPoint, viewID, ref __state);
            }
            catch (System.Exception e)
            {
                if (!warned)
                {
                    warned = true;
                    Plugin.Log?.LogWarning("Peerless/Ambush hit bonus failed (further errors hidden): " + e);
                }
            }
        }

        private static void Boost(ProjectileHit proj, Vector2 hitPoint, int viewID, ref float state)
        {
            Player firer = proj.ownPlayer;
            if (firer == null || viewID == -1)
                return;
            PeerlessScarredEffect peerless = firer.GetComponent<PeerlessScarredEffect>();
            bool armed = peerless != null && peerless.Armed;
            AmbushShot ambush = proj.GetComponent<AmbushShot>();
            bool ambushShot = ambush != null && !ambush.Used;
            if (!armed && !ambushShot)
                return;
            PhotonView view = PhotonView.Find(viewID);
            if (view == null)
                return;
            Player target = view.GetComponent<Player>();
            if (target == null || target == firer || target.teamID == firer.teamID)
                return;
            if (target.data == null || target.data.dead)
                return;
            if (target.data.block != null && target.data.block.IsBlocking())
                return; // blocking targets get no bonus
            // Bonuses stack by multiplication: a Peerless multiplier of 2 with an Ambush
            // multiplier of 1.5 gives 3, tripling this hit's damage multiplier.
            float bonus = 1f;
            // Peerless is consumed here and the Ambush shot is marked Used below, so each boost
            // applies to one hit only.
            if (armed)
            {
                bonus *= peerless.Multiplier;
                peerless.ConsumeAndBroadcast();
                PeerlessScarredEffect.OnEmpoweredHit(firer, target);
            }
            if (ambushShot)
            {
                ambush.Used = true;
                bonus *= HowlerAmbushEffect.MultiplierFor(firer);
                HowlerAmbushEffect.OnAmbushHit(firer, target, hitPoint);
            }
            // The old value is saved only once a boost is certain. A saved multiplier of exactly 0
            // skips the restore, which leaves 0 times the bonus, still 0.
            state = proj.dealDamageMultiplierr;
            proj.dealDamageMultiplierr *= bonus;
        }

        private static void Postfix(ProjectileHit __instance, float __state)
        {
            // Restore the pre-boost multiplier so the bonus applies to this hit only.
            // __state stays 0 when no boost applied.
            if (__state != 0f)
                __instance.dealDamageMultiplierr = __state;
        }
    }

    // Storm Knight: reports each hit on a live, non-blocking enemy player to the firer's
    // Storm Knight effect.
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class StormKnightHitPatch
    {
        private static bool warned;

        static void Prefix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            if (!___hasControl || wasBlocked || viewID == -1 || __instance == null)
                return;
            if (__instance.damage <= 0f)
                return; // zero-damage hits do not count
            try
            {
                OnBulletHit(__instance, viewID);
            }
            catch (System.Exception e)
            {
                if (!warned)
                {
                    warned = true;
                    Plugin.Log?.LogWarning("Storm Knight hit failed (further errors hidden): " + e);
                }
            }
        }

        /// <summary>
        /// Applies the same target rules as Boost, with no damage change.
        /// </summary>
        private static void OnBulletHit(ProjectileHit proj, int viewID)
        {
            Player firer = proj.ownPlayer;
            if (firer == null || viewID == -1)
                return;
            StormKnightEffect storm = firer.GetComponent<StormKnightEffect>();
            if (storm == null)
                return;
            PhotonView view = PhotonView.Find(viewID);
            if (view == null)
                return;
            Player target = view.GetComponent<Player>();
            if (target == null || target == firer || target.teamID == firer.teamID)
                return;
            if (target.data == null || target.data.dead)
                return;
            if (target.data.block != null && target.data.block.IsBlocking())
                return; // blocked hits never count
            storm.OnBulletHit(target);
        }
    }
}
