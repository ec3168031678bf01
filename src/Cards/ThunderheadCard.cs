/*
 * Defines a stackable card whose storm cloud comes from ThunderheadEffect through the
 * StackingEffectCard base. SetupCard only allows copies. The text reads the strike interval from
 * the effect's static Interval, and the damage, range and interval cut per copy from Plugin
 * config.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ThunderheadCard : StackingEffectCard<ThunderheadEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle()
        {
            return "Thunderhead";
        }

        protected override string GetDescription()
        {
            // The description and the "Every" row both read ThunderheadEffect.Interval, so they
            // show the same figure with at most one decimal: 2.0 shows "2s" and 2.5 shows "2.5s".
            return $"A storm cloud strikes the nearest enemy every {ThunderheadEffect.Interval:0.#}s. -{Plugin.ThunderheadExtraIntervalCut.Value:0.#}s per copy.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("thunderhead");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Cloud bolt", amount = $"{Plugin.ThunderheadDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Every", amount = $"{ThunderheadEffect.Interval:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Range", amount = $"{Plugin.ThunderheadRange.Value:0}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }
}
