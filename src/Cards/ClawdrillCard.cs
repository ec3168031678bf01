/*
 * Defines a stackable card that shortens block cooldown and ties in ClawdrillEffect, the ram
 * behaviour, through the StackingEffectCard base. The card text reads ram damage, dash bonus and
 * cooldown values from Plugin config, and the description quotes the extra ram damage per copy.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ClawdrillCard : StackingEffectCard<ClawdrillEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // cdAdd is set to the negated setting, so a positive value shortens the cooldown.
            // Max(0, …) keeps a negative setting from turning into a longer one: 0.5 gives cdAdd =
            // −0.5, and −0.3 gives 0.
            block.cdAdd = -Mathf.Max(0f, Plugin.ClawdrillBlockCooldown.Value);
        }

        protected override string GetTitle()
        {
            return "Clawdrill";
        }

        protected override string GetDescription()
        {
            return $"Helldiver rams tear into enemies (+{Plugin.ClawdrillExtraRamDamage.Value:0} per extra copy). Longer dash.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("clawdrill");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The dash bonus is stored as a fraction and shown as a percent, so 0.3 displays
            // "+30%". The cooldown uses "0.##", so 0.5 shows "-0.5s".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ram damage", amount = $"{Plugin.ClawdrillRamDamage.Value:0}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Dash length", amount = $"+{Plugin.ClawdrillDistanceBonus.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Block cooldown", amount = $"-{Plugin.ClawdrillBlockCooldown.Value:0.##}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.NatureBrown;
        }
    }
}
