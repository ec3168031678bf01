/*
 * Defines a stackable card whose dive-and-shockwave behaviour comes from IronRainEffect through
 * the StackingEffectCard base. The description switches on the IronRainReloads config flag. The
 * stat rows show base damage, radius and the damage bonus per extra copy.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;

namespace RedRisingCards.Cards
{
    public class IronRainCard : StackingEffectCard<IronRainEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle()
        {
            return "Iron Rain";
        }

        protected override string GetDescription()
        {
            // The text is chosen each time the description is built, so it follows the flag's
            // value at that moment. With the flag off, the reload clause is dropped.
            if (!Plugin.IronRainReloads.Value)
            {
                return "Block in midair while holding down: dive into a launching shockwave.";
            }
            return "Block midair holding down: dive into a shockwave. Landing reloads.";
        }

        protected override UnityEngine.GameObject GetCardArt()
        {
            return CardArt.Get("iron_rain");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The per-copy bonus is a fraction shown as a percent, so 0.25 displays "+25%". Radius
            // keeps at most one decimal, so 4.5 shows "4.5" and 4.0 shows "4".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Shockwave", amount = $"{Plugin.IronRainDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Radius", amount = $"{Plugin.IronRainRadius.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Per extra copy", amount = $"+{Plugin.IronRainExtraDamage.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }
}
