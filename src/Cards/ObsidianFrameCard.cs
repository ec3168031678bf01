/*
 * Defines a stackable card tied to ObsidianFrameEffect that also sets health and damage
 * multipliers on the stat objects passed to SetupCard. The stat lines are worked out from the same
 * config entries, so the card text matches the values it applies. Regeneration is only shown here;
 * it is not set in SetupCard.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ObsidianFrameCard : StackingEffectCard<ObsidianFrameEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // These are multipliers taken straight from config with no clamp: 1.5 doubles as
            // "+50%" in the stat line below.
            statModifiers.health = Plugin.ObsidianHealth.Value;
            // Damage uses the same multiplier form, shown as (value − 1) × 100 percent.
            gun.damage = Plugin.ObsidianDamage.Value;
        }

        protected override string GetTitle() => "Obsidian Frame";

        protected override string GetDescription() => "The Carvers go further: an Obsidian frame. Regen stacks per copy.";

        protected override GameObject GetCardArt() => CardArt.Get("obsidian_frame");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        /// <summary>
        /// With a health value of 2, the first line reads "+100%". A value below 1 would show a
        /// negative number after the "+".
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Health", amount = $"+{(Plugin.ObsidianHealth.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
            new CardInfoStat { positive = true, stat = "Regeneration", amount = $"+{Plugin.ObsidianRegen.Value:0}/s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Damage", amount = $"+{(Plugin.ObsidianDamage.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.Some }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
