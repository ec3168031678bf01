/*
 * Defines a stackable card whose whole effect is plain stat changes: more health, size and damage,
 * and slower movement, all read from Plugin config in SetupCard. The add and remove hooks are
 * empty, so nothing is attached to the player and the card acts only through these template stats.
 * GetStats turns the same config values into percent text, and GetModName tags the card with
 * Plugin.ModInitials.
 */
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class CarvedCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies are allowed, so each copy brings these stat values again.
            cardInfo.allowMultiple = true;
            statModifiers.health = Plugin.CarvedHealth.Value;
            // Size is changed but has no row in GetStats, so the card text does not show it.
            statModifiers.sizeMultiplier = Plugin.CarvedSize.Value;
            statModifiers.movementSpeed = Plugin.CarvedMoveSpeed.Value;
            gun.damage = Plugin.CarvedDamage.Value;
        }

        /// <summary>
        /// Left empty because the card needs no per-player component, so there is nothing to add
        /// here or to undo in OnRemoveCard.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        protected override string GetTitle()
        {
            return "Carved";
        }

        protected override string GetDescription()
        {
            return "The Carvers rebuilt you for war: bigger, tougher, harder hitting.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("carved");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            // Move speed is a multiplier below 1, so its row shows the loss as (1 − value) × 100
            // with a minus sign: 0.85 displays as "-15%".
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = $"+{(Plugin.CarvedHealth.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = true, stat = "Damage", amount = $"+{(Plugin.CarvedDamage.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.Some },
                new CardInfoStat { positive = false, stat = "Move speed", amount = $"-{(1f - Plugin.CarvedMoveSpeed.Value) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.lower }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        public override string GetModName()
        {
            return Plugin.ModInitials;
        }
    }
}
