/*
 * Defines four cards that each grant a stacking effect component through StackingEffectCard, so
 * taking a card adds a stack and removing it takes one away. Each card's SetupCard sets that
 * card's own stat changes from Plugin config values. GetDescription and GetStats turn the same
 * config values into card text, so the shown numbers match whatever the config holds when they
 * run. Ghost Cloak and Helldiver add block cooldown, Parasite sets a damage value, and Peerless
 * Scarred changes no base stats.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class GhostCloakCard : StackingEffectCard<GhostCloakEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple lets a player take further copies, which the stacking base class
            // counts as extra stacks.
            cardInfo.allowMultiple = true;
            // The cooldown added here is the same config value the negative "Block cooldown" stat
            // row prints, so the text and the effect stay in step.
            block.cdAdd = Plugin.CloakBlockCooldownAdd.Value;
        }

        protected override string GetTitle() => "Ghost Cloak";

        /// <summary>
        /// The per-copy bonus prints with at most one decimal: 1.5 reads "+1.5s" and 2 reads "+2s".
        /// </summary>
        protected override string GetDescription() =>
            $"Block: vanish and move faster; firing reveals. +{Plugin.CloakExtraDurationPerCopy.Value:0.#}s per extra copy.";

        protected override GameObject GetCardArt() => CardArt.Get("ghost_cloak");

        /// <summary>
        /// The rarity is whatever Plugin.Rarity returns for Uncommon.
        /// </summary>
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        protected override CardInfoStat[] GetStats()
        {
            // The Invisible row shows what GhostCloakEffect.DurationFor gives for a single copy.
            // The speed row turns the cloaked speed factor into a percentage, so 1.3 prints
            // "+30%". The cooldown row prints up to two decimals.
            return new[]
            {
                new CardInfoStat { positive = true, stat = "Invisible", amount = $"{GhostCloakEffect.DurationFor(1):0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Cloaked speed", amount = $"+{(Plugin.CloakMoveSpeed.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block cooldown", amount = $"+{Plugin.CloakBlockCooldownAdd.Value:0.##}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class HelldiverCard : StackingEffectCard<HelldiverEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Helldiver uses its own cooldown config value, which its last stat row prints.
            cardInfo.allowMultiple = true;
            block.cdAdd = Plugin.DiveBlockCooldownAdd.Value;
        }

        protected override string GetTitle() => "Helldiver";

        protected override string GetDescription()
        {
            // A window of zero or less picks the texts about what rams do, and a positive window
            // picks the texts about the next shot drilling walls. In each pair, DiveCarveTunnels
            // picks the tunnelling wording.
            if (Plugin.DiveDrillRoundWindow.Value <= 0f)
            {
                return Plugin.DiveCarveTunnels.Value
                    ? "Block: drill-dash, tunnelling through walls. Rams silence. +25%/copy."
                    : "Block: drill-dash through walls. Rams push + silence. +25%/copy.";
            }

            return Plugin.DiveCarveTunnels.Value
                ? "Block: drill-dash, tunnelling. Your next shot drills walls. +25%/copy."
                : "Block: drill-dash through walls. Next shot drills walls. +25%/copy.";
        }

        protected override GameObject GetCardArt() => CardArt.Get("helldiver");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        protected override CardInfoStat[] GetStats()
        {
            // Dash length prints the raw DiveDistance config value with one decimal; the Immune
            // row is fixed text.
            return new[]
            {
                new CardInfoStat { positive = true, stat = "Dash length", amount = $"{Plugin.DiveDistance.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "While drilling", amount = "Immune", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block cooldown", amount = $"+{Plugin.DiveBlockCooldownAdd.Value:0.##}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    public class ParasiteCard : StackingEffectCard<ParasiteEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // The damage stat row prints this value as a reduction from full damage, so 0.75 shows
            // "-25%".
            gun.damage = Plugin.ParasiteDamage.Value;
        }

        protected override string GetTitle() => "Parasite";

        protected override string GetDescription() => "Aim line shows your shot's path; bullets home. +60% homing per copy.";

        protected override GameObject GetCardArt() => CardArt.Get("parasite");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                new CardInfoStat { positive = true, stat = "Aim line", amount = "Shown", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Bullets", amount = "Homing", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = $"-{(1f - Plugin.ParasiteDamage.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.slightlyLower },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    public class PeerlessScarredCard : StackingEffectCard<PeerlessScarredEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // No base stats change here; further copies only add stacks.
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle() => "Peerless Scarred";

        protected override string GetDescription() =>
            "Your first hit lands far harder, then recharges. A gold star shows it.";

        protected override GameObject GetCardArt() => CardArt.Get("peerless_scarred");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        protected override CardInfoStat[] GetStats()
        {
            // A recharge of zero or less leaves out the Recharge row, so the card shows two rows
            // instead of three. Multiplier rows print one decimal, so 2.5 shows "x2.5" and 3 shows
            // "x3".
            if (Plugin.PeerlessRecharge.Value <= 0f)
            {
                return new[]
                {
                    new CardInfoStat { positive = true, stat = "First hit", amount = $"x{Plugin.PeerlessMultiplier.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                    new CardInfoStat { positive = true, stat = "Per extra copy", amount = $"+x{Plugin.PeerlessExtraCopyMultiplier.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                };
            }

            return new[]
            {
                new CardInfoStat { positive = true, stat = "First hit", amount = $"x{Plugin.PeerlessMultiplier.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Recharge", amount = $"{Plugin.PeerlessRecharge.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Per extra copy", amount = $"+x{Plugin.PeerlessExtraCopyMultiplier.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
