/*
 * Defines a stackable card that adds a blast to full charges through PulseOverchargeEffect, tied
 * in by the StackingEffectCard base. SetupCard only allows copies. The description and stat rows
 * read blast damage, radius, extra damage per copy and the charge speed-up from Plugin config.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class OverchargeCard : StackingEffectCard<PulseOverchargeEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle()
        {
            return "Overcharge";
        }

        protected override string GetDescription()
        {
            return $"Full charges detonate in a blast (+{Plugin.OverchargeExtraDamage.Value:0} per copy). Faster charge.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("overcharge");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The charge-time row clamps the speed-up to 0–0.9 before showing it, so the text
            // never claims more than "-90%". A setting of 0.25 shows "-25%", and 1.5 shows "-90%".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Blast", amount = $"{Plugin.OverchargeDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Blast radius", amount = $"{Plugin.OverchargeRadius.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Charge time", amount = $"-{Mathf.Clamp(Plugin.OverchargeChargeFaster.Value, 0f, 0.9f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }
}
