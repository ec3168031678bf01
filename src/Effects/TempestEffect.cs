/*
 * Two block-triggered effects hook the player's Block.BlockAction event in Start, unhook it in
 * OnDestroy, and act only on the machine where the player is local. Tempest picks the nearest
 * visible enemies in range and has the holder's StormKnightEffect call lightning on each. Willow
 * Way asks the holder's RazorEffect to whirl. Both do nothing unless the companion effect is on
 * the same player.
 */
using System.Collections.Generic;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Tempest: on blocking, StormKnight lightning is called down on the closest enemies in range.
    /// Extra copies add damage.
    /// </summary>
    public class TempestEffect : StackingEffect
    {
        /// <summary>
        /// Static, so the first-strike log line appears once for all Tempest holders together, not
        /// once each.
        /// </summary>
        private static bool logged;
        private Block block;

        protected override void Awake()
        {
            base.Awake();
            // Block is cached after the base Awake; with no data it stays null and Start attaches
            // no handler.
            block = data != null ? data.block : null;
        }

        private void Start()
        {
            if (block != null)
            {
                block.BlockAction += OnBlock;
            }
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (!Players.IsLocal(data) || data.dead || !data.isPlaying || player == null)
            {
                return;
            }

            StormKnightEffect storm = GetComponent<StormKnightEffect>();
            // Without StormKnightEffect on this player there is nothing to call lightning with, so
            // blocking does nothing.
            if (storm == null || PlayerManager.instance == null)
            {
                return;
            }

            float range = Mathf.Max(0f, Plugin.TempestRange.Value);
            // Targets are capped at 8, and a range or count of zero disables the effect.
            int targets = Mathf.Clamp(Plugin.TempestTargets.Value, 0, 8);
            if (range <= 0f || targets <= 0)
            {
                return;
            }

            Vector2 origin = transform.position;
            List<Player> candidates = new List<Player>();
            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == player || other.teamID == player.teamID ||
                    other.data == null || other.data.dead || !other.gameObject.activeInHierarchy ||
                    GhostCloakEffect.IsHiddenHere(other))
                {
                    continue;
                }

                // Squared distances avoid a square root, and an enemy exactly at the range still
                // counts.
                if (((Vector2)other.transform.position - origin).sqrMagnitude <= range * range)
                {
                    candidates.Add(other);
                }
            }

            // Sorting puts the nearest first, so when more enemies are in range than targets
            // allowed, the closest ones are struck.
            candidates.Sort((a, b) =>
                (((Vector2)a.transform.position - origin).sqrMagnitude)
                .CompareTo(((Vector2)b.transform.position - origin).sqrMagnitude));

            // Negative config values count as zero, and the extra damage is scaled by Extra(3)
            // from the base class.
            float boltDamage = Mathf.Max(0f, Plugin.TempestDamage.Value) +
                                Mathf.Max(0f, Plugin.TempestExtraDamage.Value) * Extra(3);
            // Example: with 5 targets allowed and 2 enemies in range, 2 bolts are called.
            int boltCount = Mathf.Min(targets, candidates.Count);

            for (int i = 0; i < boltCount; i++)
            {
                storm.CallDown(candidates[i], boltDamage);
            }

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Tempest: first block ({boltCount} of {candidates.Count} enemies in range struck for {boltDamage:0}).");
            }
        }
    }

    /// <summary>Willow Way: on blocking, unleashes your razor outward in a whirl.</summary>
    public class WillowWayEffect : StackingEffect
    {
        private Block block;

        protected override void Awake()
        {
            base.Awake();
            block = data != null ? data.block : null;
        }

        private void Start()
        {
            if (block != null)
            {
                block.BlockAction += OnBlock;
            }
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the local owner starts the whirl, and nothing happens without an active razor.
            if (!Players.IsLocal(data) || data.dead || !data.isPlaying)
            {
                return;
            }

            RazorEffect razor = GetComponent<RazorEffect>();
            if (razor != null && razor.isActiveAndEnabled)
            {
                razor.OwnerWhirl();
            }
        }
    }
}
