/*
 * Defines a single-copy card that turns Gravity Boots flight into a ram, with behaviour from
 * RipwingEffect through the StackingEffectCard base. It changes no stats itself. The rows show ram
 * damage, flight thrust as a percent gain, and extra flight time.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class RipwingCard : StackingEffectCard<RipwingEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Ripwing";
        }

        protected override string GetDescription()
        {
            return "Flying with Gravity Boots, you ram enemies. Faster, longer flight.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("ripwing");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Thrust is a multiplier, so 1.4 displays "+40%". Extra flight keeps at most one
            // decimal, so 1.5 shows "+1.5s".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ram damage", amount = $"{Plugin.RipwingRamDamage.Value:0}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Flight thrust", amount = $"+{(Plugin.RipwingSpeed.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Flight", amount = $"+{Plugin.RipwingExtraFlight.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }
}
