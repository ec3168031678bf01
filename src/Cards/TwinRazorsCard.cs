/*
 * Defines a single-copy card that gives Razor its twin form, with TwinRazorsForm tied in through
 * the StackingEffectCard base. It ends the gate chain started by RazorCard, because adding it
 * disarms CardGate for the player rather than arming another card. The stat rows read the
 * TwinDeflects flag and the twin entry in RazorEffect.Forms.
 */
using RedRisingCards.Effects;
using RedRisingCards.Patches;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class TwinRazorsCard : StackingEffectCard<TwinRazorsForm>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            // The base hook runs first, then Disarm. There is no OnRemoveCard override here, so
            // removing the card runs only the base hook.
            CardGate.Disarm(player);
        }

        protected override string GetTitle()
        {
            return "Twin Razors";
        }

        protected override string GetDescription()
        {
            return "Requires Reaper Scythe. Two razors: every cut is a lunge.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("twin_razors");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // The caught-shots row reads the TwinDeflects flag when the rows are built: true shows
            // "Return" and false shows "Cut". Damage per cut uses "0.##", so 0.65 shows "x0.65",
            // and that row is marked negative.
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Every cut", amount = "Lunges", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Caught shots", amount = Plugin.TwinDeflects.Value ? "Return" : "Cut", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage/cut", amount = $"x{RazorEffect.Forms[RazorEffect.TwinForm].Damage:0.##}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
    }
}
