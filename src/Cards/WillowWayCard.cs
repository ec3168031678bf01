using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    /// <summary>
    /// Defines a single-pick card tied to WillowWayEffect. Its stat lines show spin damage as a
    /// multiplier and spin reach as a percentage, both read from Plugin config entries. Unlike the
    /// other cards here, SetupCard changes no gun or character stats.
    /// </summary>
    public class WillowWayCard : StackingEffectCard<WillowWayEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy can be taken, since there is no per-copy bonus.
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle() => "Willow Way";

        protected override string GetDescription() => "Block: your razor spins in a full circle, cutting enemies and bullets.";

        protected override GameObject GetCardArt() => CardArt.Get("willow_way");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        /// <summary>
        /// Damage is shown as a multiplier with up to two decimals, so 1.5 reads "x1.5". A reach of
        /// 1.25 reads "+25%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Spin cut", amount = $"x{Plugin.WillowDamage.Value:0.##}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Spin reach", amount = $"+{(Plugin.WillowReach.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Cuts bullets", amount = "360°", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
