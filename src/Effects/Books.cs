using System;
using System.Collections.Generic;
using System.Linq;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// Shared basics: a reset list, targeting against the OWNER's team, blasts, and a copy count.
    internal static class Books
    {
        private static readonly List<IBooksReset> Resettable = new List<IBooksReset>();

        internal static void Track(IBooksReset fx)
        {
            // Duplicates are skipped so a card resets once per ResetAll.
            if (fx != null && !Resettable.Contains(fx)) Resettable.Add(fx);
        }
        internal static void Untrack(IBooksReset fx) => Resettable.Remove(fx);

        /// Wipes every card's state and clears all Dread.
        internal static void ResetAll()
        {
            // Iterates a copy so a reset that tracks or untracks effects cannot break the loop;
            // one failing card is logged and the rest still reset.
            foreach (var fx in Resettable.ToArray())
            {
                try { fx?.BooksReset(); }
                catch (Exception e) { Plugin.Log?.LogWarning($"Books card reset failed: {e.Message}"); }
            }
            BooksDread.ClearAll();
        }

        /// A living non-dead player on a team other than the owner's.
        internal static bool IsEnemy(Player owner, Player p)
            => owner != null && p != null && p != owner && p.teamID != owner.teamID
               && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;

        internal static bool IsBlocking(Player p)
            => p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();

        /// Damage and launch for every enemy of the OWNER in the radius, no ProjectileHit needed
        /// (drop pod, nova). The owner is the attacker.
        /// Launch: up-and-out from the center, less toward the edge. Returns the amount hit.
        internal static int OwnerBlast(Player owner, Vector2 center, float radius,
                                       float damage, float launch, float up)
        {
            if (owner == null || PlayerManager.instance == null || radius <= 0f) return 0;
            var hit = 0;
            foreach (var p in PlayerManager.instance.players)
            {
                if (!IsEnemy(owner, p)) continue;
                var pos = (Vector2)p.transform.position;
                var dist = Vector2.Distance(pos, center);
                // Distance is cut by the body radius, so an enemy whose edge touches the blast is
                // hit.
                if (dist - Players.Radius(p) > radius) continue;    // beyond the whole body
                // Blocking enemies are spared both the damage and the launch, and are not counted.
                if (IsBlocking(p)) continue;                        // blocking = spared
                hit++;
                // Damage and launch fall linearly from full at the center to 60% at the radius; at
                // half the radius the factor is 0.8. The 0.1 floor avoids dividing by a tiny
                // radius.
                var falloff = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(dist / Mathf.Max(0.1f, radius)));
                var dir = Launch.AwayAndUp(center, pos, up);
                var hp = p.data.healthHandler;
                if (hp != null && damage > 0f) hp.CallTakeDamage(dir * damage * falloff, pos, null, owner, true);
                if (launch > 0f) Launch.Send(p, dir * launch * falloff, 0.6f);
            }
            return hit;
        }

        /// Copies of the card held (0 without it), extra copies counted up to maxCopies.
        internal static int Copies(StackingEffect fx, int maxCopies = 3) => fx == null ? 0 : 1 + fx.Extra(maxCopies);
    }
}
