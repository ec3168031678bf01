/*
 * Defines a single-copy Rare card that raises health and ties in ImperatorPlateEffect through the
 * StackingEffectCard base. Its text presents it as an upgrade of the Aureate Armor save. The stat
 * rows show the health gain, the recharge time in seconds and the nova damage, all from Plugin
 * config.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ImperatorPlateCard : StackingEffectCard<ImperatorPlateEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // As with the other health cards, the value is a multiplier, and GetStats shows 1.2 as
            // "+20%".
            statModifiers.health = Plugin.PlateHealth.Value;
        }

        protected override string GetTitle()
        {
            return "Imperator Plate";
        }

        protected override string GetDescription()
        {
            return "Your Aureate Armor save recharges, and each save erupts in a nova.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("imperator_plate");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Rare);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Recharge and nova damage use the "0" format, so fractional settings are rounded in
            // the text: 7.6 shows "8s".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = $"+{(Plugin.PlateHealth.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = true, stat = "Save recharge", amount = $"{Plugin.PlateRecharge.Value:0}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Save nova", amount = $"{Plugin.PlateNovaDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
    }
}
