/*
 * Defines a stackable card whose behaviour comes from HowlerAmbushEffect, tied in through the
 * StackingEffectCard base. It has no stat changes of its own, and SetupCard only allows copies.
 * The text and stat rows are built from Plugin config plus the effect's static Multiplier.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class HowlerAmbushCard : StackingEffectCard<HowlerAmbushEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        protected override string GetTitle()
        {
            return "Howler Ambush";
        }

        protected override string GetDescription()
        {
            // The per-copy bonus uses the "0.#" format, so 0.5 shows "+x0.5" and 1.0 shows "+x1".
            return $"Hits out of the Ghost Cloak crit and silence. +x{Plugin.AmbushExtraMultiplier.Value:0.#} per extra copy.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("howler_ambush");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The damage row reads HowlerAmbushEffect.Multiplier rather than a config entry, so
            // the card text shows whatever that static value returns.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ambush damage", amount = $"x{HowlerAmbushEffect.Multiplier:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Silence", amount = $"{Plugin.AmbushSilence.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Invisible", amount = $"+{Plugin.AmbushExtraCloak.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }
}
