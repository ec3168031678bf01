/*
 * Defines a single-copy card that adds reaping cuts to Razor through ReapingStrokeEffect and the
 * StackingEffectCard base. It changes no stats. The description and rows show the damage
 * multiplier, the health threshold and the block cooldown refund from Plugin config.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ReapingStrokeCard : StackingEffectCard<ReapingStrokeEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Reaping Stroke";
        }

        protected override string GetDescription()
        {
            // The threshold is clamped to 0–1 here and in GetStats, so both texts agree. A setting
            // of 0.3 reads "30%", 1.5 reads "100%" and a negative setting reads "0%".
            return $"Razor cuts on enemies under {Mathf.Clamp01(Plugin.ReapThreshold.Value) * 100f:0}% health reap them: huge damage.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("reaping_stroke");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Reaping cut", amount = $"x{Plugin.ReapDamage.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Below health", amount = $"{Mathf.Clamp01(Plugin.ReapThreshold.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block refund", amount = $"{Plugin.ReapBlockRefund.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }
}
