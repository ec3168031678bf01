/*
 * Runs before ProjectileHit.RPCA_DoHit and acts only on the instance whose hasControl is set, for
 * unblocked hits with a known owner. The hit's PhotonView is resolved to an enemy Player or left
 * null. The owner's Lightbringer then handles an unused lance shot, Mercury Rain gets every such
 * hit with the possibly null target, and Fear Knight gets damaging enemy hits. Only the first
 * caught exception is logged.
 */
using HarmonyLib;
using Photon.Pun;
using RedRisingCards.Effects;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Books owner-side bullet hit logic: Lightbringer lance hits, Mercury Rain hits,
    /// and Fear Knight hits on enemies.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class BooksHitPatch
    {
        private static bool warned;

        private static void Prefix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (!___hasControl || __instance == null || wasBlocked)
            {
                return;
            }

            Player owner = __instance.ownPlayer;
            if (owner == null)
            {
                return;
            }

            try
            {
                Player target = null;
                // A viewID of -1 is skipped; target also stays null when the view has no Player or
                // Books.IsEnemy rejects it.
                if (viewID != -1)
                {
                    PhotonView tv = PhotonView.Find(viewID);
                    Player candidate = tv != null ? tv.GetComponent<Player>() : null;
                    if (Books.IsEnemy(owner, candidate))
                    {
                        target = candidate;
                    }
                }

                var shot = __instance.GetComponent<BooksLanceShot>();
                if (shot != null && !shot.Used)
                {
                    var lb = owner.GetComponent<LightbringerEffect>();
                    if (lb != null)
                    {
                        lb.OwnerLanceHit(shot, hitPoint);
                    }
                    else
                    {
                        // Without Lightbringer the shot is still marked used, so later hits of it
                        // skip this branch.
                        shot.Used = true;
                    }
                }

                var mr = owner.GetComponent<MercuryRainEffect>();
                if (mr != null)
                {
                    mr.OwnerBulletHit(hitPoint, target);
                }

                // Fear Knight is skipped for zero-damage bullets even when they hit an enemy.
                if (target != null && __instance.damage > 0f)
                {
                    var fk = owner.GetComponent<FearKnightEffect>();
                    if (fk != null)
                    {
                        fk.OwnerBulletHit(target);
                    }
                }
            }
            catch (System.Exception e)
            {
                if (warned)
                {
                    return;
                }

                warned = true;
                Plugin.Log?.LogWarning($"Books hit effect (Lightbringer / Mercury Rain / Fear Knight) failed (further errors hidden): {e}");
            }
        }
    }
}
