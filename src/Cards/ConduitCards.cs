/*
 * Declares four single-copy cards: Wrathbolt, Phantom Drill, Gilded Seeker and Comet Gauntlet.
 * Each is tied to its effect component through StackingEffectCard. Their stat rows are built
 * inline as CardInfoStat values and read Plugin config entries each time GetStats runs, so the
 * card text shows the live config. Some entries are clamped only for display here, and all
 * descriptions are fixed strings.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class WrathboltCard : StackingEffectCard<WrathboltEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken, so the rows show flat values with no per-copy scaling.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Wrathbolt";
        protected override string GetDescription() => "Your lightning feeds on rage: it grows with it, strikes fast, heals.";
        protected override GameObject GetCardArt() => CardArt.Get("wrathbolt");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Bolts at rage", amount = $"+{Plugin.WrathRageScale.Value * Mathf.Max(0f, Plugin.RageMaxBonus.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Strike delay", amount = $"{Plugin.WrathStrikeDelay.Value:0.##}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Bolt lifesteal", amount = $"{Plugin.WrathLifesteal.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class PhantomDrillCard : StackingEffectCard<PhantomDrillEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Phantom Drill";
        protected override string GetDescription() => "Block: vanish into an unseen drill dash. Rams from the cloak wound.";
        protected override GameObject GetCardArt() => CardArt.Get("phantom_drill");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Cloaked ram", amount = $"{Plugin.PhantomRamDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Invisible", amount = $"+{Plugin.PhantomExtraCloak.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Dash length", amount = $"+{Plugin.PhantomDashBonus.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class GildedSeekerCard : StackingEffectCard<GildedSeekerEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Gilded Seeker";
        protected override string GetDescription() => "While your gold star is ready, your shots hunt. Its hit silences.";
        protected override GameObject GetCardArt() => CardArt.Get("gilded_seeker");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Seeker homing", amount = $"{Plugin.SeekerTurnRate.Value:0}°/s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Star recharge", amount = $"-{Mathf.Clamp(Plugin.SeekerRechargeCut.Value, 0f, 0.9f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Gold hit", amount = $"{Plugin.SeekerSilence.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class CometGauntletCard : StackingEffectCard<CometGauntletEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Comet Gauntlet";
        protected override string GetDescription() => "Flying, full-charge punches hurl you after them as a burning comet.";
        protected override GameObject GetCardArt() => CardArt.Get("comet_gauntlet");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Comet damage", amount = $"{Plugin.CometDamage.Value:0}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Comet dash", amount = $"{Plugin.CometDistance.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Air charge", amount = $"-{Mathf.Clamp(Plugin.CometChargeCut.Value, 0f, 0.9f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }
}
