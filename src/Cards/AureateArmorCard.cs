/*
 * Defines a single-copy Rare card that raises health and ties in AureateArmorEffect through the
 * StackingEffectCard base, which carries the cheat-death behaviour. SetupCard sets the stat
 * change. The Get methods build the title, text, art, theme and stat rows from the same Plugin
 * config values, so the card text follows the settings.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class AureateArmorCard : StackingEffectCard<AureateArmorEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // Health here is a multiplier, which is why GetStats shows it as (value − 1) × 100: a
            // setting of 1.25 displays as "+25%".
            statModifiers.health = Plugin.ArmorHealth.Value;
        }

        protected override string GetTitle()
        {
            return "Aureate Armor";
        }

        protected override string GetDescription()
        {
            return "Once per point, a killing blow leaves you standing, healed, shielded.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("aureate_armor");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Rare);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The heal row clamps the fraction to 0–1 before display, so a setting of 1.4 shows
            // "100%" and −0.2 shows "0%". The "0" format rounds to whole percents.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = $"+{(Plugin.ArmorHealth.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "Cheat death", amount = "Once", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Heal on save", amount = $"{Mathf.Clamp01(Plugin.ArmorHealFraction.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }
}
