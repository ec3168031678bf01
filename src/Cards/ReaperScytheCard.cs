/*
 * Defines a single-copy card that switches Razor to its scythe form, with ReaperScytheForm tied in
 * through the StackingEffectCard base. Adding it arms CardGate with Twin Razors and removing it
 * disarms, continuing the chain Razor → Reaper Scythe → Twin Razors. The description and stat rows
 * read the form table RazorEffect.Forms, comparing the scythe entry with the straight one.
 */
using RedRisingCards.Effects;
using RedRisingCards.Patches;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class ReaperScytheCard : StackingEffectCard<ReaperScytheForm>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            // Arming passes TwinRazors, whose own text says it requires Reaper Scythe. As in
            // RazorCard, the base hook runs first.
            CardGate.Arm(player, CardGate.TwinRazors);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnRemoveCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            CardGate.Disarm(player);
        }

        protected override string GetTitle()
        {
            return "Reaper Scythe";
        }

        protected override string GetDescription()
        {
            // The arc comes from the scythe form entry and is rounded to whole degrees in the
            // text.
            return $"Requires Razor. Huge {RazorEffect.Forms[RazorEffect.ScytheForm].Arc:0}° sweeps hook enemies onto the blade.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("reaper_scythe");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Reach is shown as the scythe's gain over the straight form, so reaches of 1.5 and
            // 1.0 give (1.5 / 1.0 − 1) × 100 = "+50%". Damage is the scythe entry's own
            // multiplier, not a ratio.
            var from = RazorEffect.Forms[RazorEffect.StraightForm];
            var to = RazorEffect.Forms[RazorEffect.ScytheForm];
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Damage", amount = $"x{to.Damage:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Reach", amount = $"+{(to.Reach / from.Reach - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Swing speed", amount = "Slower", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }
}
