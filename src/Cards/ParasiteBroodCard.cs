/*
 * Defines a stackable card whose infest-and-drain behaviour comes from ParasiteBroodEffect through
 * the StackingEffectCard base. SetupCard changes no stats. The description quotes the extra drain
 * per copy, and the rows show drain per second, duration and the share of drain returned as
 * healing, all from Plugin config.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;

namespace RedRisingCards.Cards
{
    public class ParasiteBroodCard : StackingEffectCard<ParasiteBroodEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle()
        {
            return "Parasite Brood";
        }

        protected override string GetDescription()
        {
            return $"Bullet hits infest enemies, draining health into you. +{Plugin.BroodExtraDrain.Value:0}/s per copy.";
        }

        protected override UnityEngine.GameObject GetCardArt()
        {
            return CardArt.Get("parasite_brood");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Healing is a fraction shown as a whole percent, so 0.5 displays "50%". Unlike the
            // armor card's heal row it is not clamped, so a setting above 1 shows more than 100%.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Infest drain", amount = $"{Plugin.BroodDrainPerSecond.Value:0}/s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Duration", amount = $"{Plugin.BroodDuration.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Healing", amount = $"{Plugin.BroodHealFraction.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
    }
}
