/*
 * Declares three cards. Gravity Boots derives from CustomCard and handles its effect by hand:
 * SetupCard changes block cooldown and bullet gravity, OnAddCard finds or adds a
 * GravityBootsEffect and raises its Stacks count, and OnRemoveCard lowers it and destroys the
 * component at zero. Storm Knight and Rage Knight use StackingEffectCard with their effect types
 * and allow multiple copies. All card text reads Plugin config values when built.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    /// <summary>
    /// Block triggers a gravity-free flight; bullet drop and block cooldown change for balance.
    /// </summary>
    public class GravityBootsCard : CustomCard
    {
        internal static CardInfo Card;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // The configured seconds are set as the block's added cooldown; the stat row shows the
            // same value as a negative "+Xs".
            block.cdAdd = Plugin.BootsBlockCooldownAdd.Value;
            // Bullet gravity is clamped to 0..2 here and in GetStats, so the stat text matches the
            // value applied.
            gun.gravity = Mathf.Clamp(Plugin.BootsBulletGravity.Value, 0f, 2f);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reuses an existing component, so repeated adds share one GravityBootsEffect and only
            // its Stacks count changes.
            GravityBootsEffect effect = player.gameObject.GetComponent<GravityBootsEffect>();
            if (effect == null) effect = player.gameObject.AddComponent<GravityBootsEffect>();
            effect.Stacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            GravityBootsEffect effect = player.gameObject.GetComponent<GravityBootsEffect>();
            // A removal with no component on the player has nothing to undo.
            if (effect == null) return;
            effect.Stacks--;
            // DestroyImmediate removes the component at once when the last stack goes. A re-add in
            // the same frame then finds nothing and creates a fresh component starting from zero
            // stacks.
            if (effect.Stacks <= 0) Object.DestroyImmediate(effect);
        }

        protected override string GetTitle() => "Gravity Boots";
        protected override string GetDescription() => "Block: gravity cuts out and you fly fast in any direction.";
        protected override GameObject GetCardArt() => CardArt.Get("gravity_boots");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats()
        {
            // The row shows how far gravity moves from 1. A gravity of 0.4 gives 0.6, shown as a
            // positive "-60%". A gravity of 1.5 gives −0.5, shown as a negative "+50%".
            float bulletGrav = 1f - Mathf.Clamp(Plugin.BootsBulletGravity.Value, 0f, 2f);
            return new[]
            {
                new CardInfoStat { positive = true, stat = "Flight", amount = $"{Plugin.BootsDuration.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = bulletGrav >= 0f, stat = "Bullet drop", amount = $"{(bulletGrav >= 0f ? "-" : "+")}{Mathf.Abs(bulletGrav) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Block cooldown", amount = $"+{Plugin.BootsBlockCooldownAdd.Value:0.##}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => Plugin.ModInitials;
    }

    public class StormKnightCard : StackingEffectCard<StormKnightEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies are allowed; the third row gives the bonus each extra copy adds.
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Storm Knight";
        protected override string GetDescription() => "Bullet hits call down lightning that arcs to nearby enemies.";
        protected override GameObject GetCardArt() => CardArt.Get("storm_knight");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Bolt", amount = $"{Plugin.StormBoltDamage.Value:0} dmg", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Arcs", amount = $"{Mathf.Clamp(Plugin.StormArcTargets.Value, 0, 2)}x{Plugin.StormArcDamage.Value:0}", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Per extra copy", amount = $"+{Plugin.StormExtraCopyBonus.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    /// <summary>Hits harder the lower the player's health, and moves faster.</summary>
    public class RageKnightCard : StackingEffectCard<RageKnightEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // The movement multiplier is set on the card's stat modifiers. The row below shows it
            // as a gain: 1.15 gives "+15%".
            statModifiers.movementSpeed = Plugin.RageMoveSpeed.Value;
        }
        protected override string GetTitle() => "Rage Knight";
        protected override string GetDescription() => "The lower your health, the harder you hit. A red aura shows it.";
        protected override GameObject GetCardArt() => CardArt.Get("rage_knight");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Low-HP damage", amount = $"+{Plugin.RageMaxBonus.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Move speed", amount = $"+{(Plugin.RageMoveSpeed.Value - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = true, stat = "Per extra copy", amount = $"+{Plugin.RageExtraCopyBonus.Value * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }
}
