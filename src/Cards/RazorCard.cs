/*
 * Defines a single-copy melee card whose behaviour comes from RazorEffect through the
 * StackingEffectCard base. SetupCard sets the projectile colour. OnAddCard and OnRemoveCard run
 * the base hooks and then arm or disarm CardGate for the player, passing Reaper Scythe when
 * arming. The stat rows show cut damage, the javelin multiplier and that the gun is lost.
 */
using RedRisingCards.Effects;
using RedRisingCards.Patches;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class RazorCard : StackingEffectCard<RazorEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // Channels are in the 0–1 range, with alpha 1 for a fully opaque colour.
            gun.projectileColor = new Color(0.62f, 0.91f, 1f, 1f);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The base hook runs before arming. Arming passes CardGate.ReaperScythe, the card
            // whose text says it requires Razor.
            base.OnAddCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            CardGate.Arm(player, CardGate.ReaperScythe);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            base.OnRemoveCard(player, gun, gunAmmo, data, health, gravity, block, characterStats);
            // Disarm is called after the base hook, matching the Arm call in OnAddCard.
            CardGate.Disarm(player);
        }

        protected override string GetTitle()
        {
            return "Razor";
        }

        protected override string GetDescription()
        {
            return "Tap fire: cut. Hold fire: throw. Block: parry. Slashes cut bullets.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("razor");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Cut", amount = $"{Plugin.RazorDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Javelin", amount = $"x{Plugin.RazorJavelinDamage.Value:0.#}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Your gun", amount = "Lost", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }
    }
}
