/*
 * Defines a stackable card tied to TempestEffect that also sets a bullet speed multiplier in
 * SetupCard. Its stat lines show bolt damage, target count and speed, all read from Plugin config
 * entries.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class TempestCard : StackingEffectCard<TempestEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // The speed multiplier is clamped to 0.5–3, so a config value of 5 gives 3. The stat
            // line uses the same clamp and shows "+200%".
            gun.projectileSpeed = Mathf.Clamp(Plugin.TempestBulletSpeed.Value, 0.5f, 3f);
        }

        protected override string GetTitle() => "Tempest";

        protected override string GetDescription() => $"Block: lightning strikes the nearest enemies. +{Plugin.TempestExtraDamage.Value:0} dmg per extra copy.";

        protected override GameObject GetCardArt() => CardArt.Get("tempest");

        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);

        /// <summary>
        /// The target count is clamped to 0–8 only for display. The bolt damage is printed with no
        /// decimals.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Block bolt", amount = $"{Plugin.TempestDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Targets", amount = $"{Mathf.Clamp(Plugin.TempestTargets.Value, 0, 8)}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Bullet speed", amount = $"+{(Mathf.Clamp(Plugin.TempestBulletSpeed.Value, 0.5f, 3f) - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
