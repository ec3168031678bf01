/*
 * Defines a single-copy card that turns Iron Rain into a meteor impact, with its behaviour
 * supplied by PlanetfallEffect through the StackingEffectCard base. SetupCard changes no stats.
 * The rows present the impact damage and radius multipliers as percent gains, plus the molten
 * ground damage per second.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class PlanetfallCard : StackingEffectCard<PlanetfallEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        protected override string GetTitle()
        {
            return "Planetfall";
        }

        protected override string GetDescription()
        {
            return "Iron Rain becomes a meteor: bigger impact, leaves molten ground.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("planetfall");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Damage and radius settings are multipliers, so 1.5 displays "+50%" and 2 displays
            // "+100%".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Impact damage", amount = $"+{(Plugin.PlanetfallDamage.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Impact radius", amount = $"+{(Plugin.PlanetfallRadius.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Molten ground", amount = $"{Plugin.PlanetfallPoolDps.Value:0}/s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
    }
}
