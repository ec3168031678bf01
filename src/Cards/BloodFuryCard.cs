/*
 * Defines a card whose block effect comes from BloodFuryEffect through the StackingEffectCard
 * base. SetupCard only allows repeat picks. The description and stat lines read the Plugin config
 * entries each time they are built, so the card text follows the current settings.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class BloodFuryCard : StackingEffectCard<BloodFuryEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Extra copies are allowed because the description promises extra fury time for each
            // copy.
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle() => "Blood Fury";

        protected override string GetDescription() => $"Block: {Plugin.FuryDuration.Value:0.#}s fury: max rage, faster feet and gun. +{Plugin.FuryExtraDuration.Value:0.#}s per copy.";

        protected override GameObject GetCardArt() => CardArt.Get("blood_fury");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        /// <summary>
        /// Fire rate is clamped to 1–3 before it is shown, so 1.5 reads "+50%" and 5 reads "+200%".
        /// A negative rage bonus shows as "+0%".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Fury damage", amount = $"+{Mathf.Max(0f, Plugin.RageMaxBonus.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Fury fire rate", amount = $"+{(Mathf.Clamp(Plugin.FuryFireRate.Value, 1f, 3f) - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = false, stat = "Cooldown", amount = $"{Plugin.FuryCooldown.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
