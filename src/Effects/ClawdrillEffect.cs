using UnityEngine;

namespace RedRisingCards.Effects
{
    /// CLAWDRILL — holding the card raises the player's distance factor by a configured bonus.
    public class ClawdrillEffect : StackingEffect
    {
        /// The distance factor for the player: 1 without the card; 1 + bonus with it. Null-safe.
        internal static float DistanceFactor(Player p)
            => p != null && p.GetComponent<ClawdrillEffect>() != null
                ? 1f + Mathf.Max(0f, Plugin.ClawdrillDistanceBonus.Value)
                : 1f;
    }
}
