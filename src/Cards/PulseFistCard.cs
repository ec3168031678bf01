/*
 * Defines a single-copy card for a charge-and-release punch. SetupCard sets gun knockback and size
 * from config. OnAddCard attaches one PulseFistEffect component to the player and OnRemoveCard
 * destroys it, so the component lasts as long as the card. GetStats estimates how much larger a
 * fully charged shot is than a normal one, using one size formula for both, and shows that ratio
 * beside the damage gain and charge time.
 */
using RedRisingCards.Effects;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    public class PulseFistCard : CustomCard
    {
        internal static CardInfo Card;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            gun.knockback = Plugin.FistKnockback.Value;
            gun.size = Plugin.FistFlatSize.Value;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Checks first so a repeated add never puts two PulseFistEffect components on one
            // player.
            if (player.gameObject.GetComponent<PulseFistEffect>() == null)
            {
                player.gameObject.AddComponent<PulseFistEffect>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            PulseFistEffect effect = player.gameObject.GetComponent<PulseFistEffect>();
            if (effect != null)
            {
                // DestroyImmediate removes the component at once rather than at the end of the
                // frame, so a card added again in the same frame finds none and attaches a fresh
                // one.
                Object.DestroyImmediate(effect);
            }
        }

        protected override string GetTitle()
        {
            return "Pulse Fist";
        }

        protected override string GetDescription()
        {
            return "Hold fire to charge, release to punch. Full charges hit huge.";
        }

        protected override GameObject GetCardArt()
        {
            return CardArt.Get("pulse_fist");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return Plugin.Rarity(CardInfo.Rarity.Uncommon);
        }

        protected override CardInfoStat[] GetStats()
        {
            float maxMult = Plugin.FistMaxDamage.Value;
            // Both sizes are 0.3 plus 55 raised to 0.85, divided by 400. The full-charge size
            // scales the 55 by the damage multiplier and adds the flat and charged size settings.
            // With maxMult 3 and both size settings 0, normal ≈ 0.375 and full ≈ 0.492, so the row
            // shows "x1.3".
            float normalSize = 0.3f + Mathf.Pow(55f, 0.85f) / 400f;
            float fullSize = 0.3f + Mathf.Pow(55f * maxMult, 0.85f) / 400f + Plugin.FistFlatSize.Value + Plugin.FistChargedSize.Value;
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Charged damage", amount = $"+{(maxMult - 1f) * 100f:0}%", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = true, stat = "Bullet size", amount = $"x{fullSize / normalSize:0.#}", simepleAmount = CardInfoStat.SimpleAmount.aLotOf },
                new CardInfoStat { positive = false, stat = "Charge time", amount = $"{Plugin.FistChargeTime.Value:0.#}s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override string GetModName()
        {
            return Plugin.ModInitials;
        }
    }
}
