/*
 * Keeps one effect component of type T per player and counts copies in its Stacks field. Adding a
 * card finds or creates the component and adds one; removing a card subtracts one and destroys the
 * component at zero.
 */
using RedRisingCards.Effects;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Cards
{
    /// <summary>Card that adds a stacking effect component to the player; each copy adds one stack.</summary>
    public abstract class StackingEffectCard<T> : CustomCard where T : StackingEffect
    {
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            T effect = player.gameObject.GetComponent<T>();
            // An existing component is reused, so a second copy stacks on it instead of adding
            // another component.
            if (effect == null)
            {
                effect = player.gameObject.AddComponent<T>();
            }

            effect.Stacks++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            T effect = player.gameObject.GetComponent<T>();
            if (effect == null)
            {
                return;
            }

            effect.Stacks--;
            if (effect.Stacks <= 0)
            {
                // DestroyImmediate removes it at once, so a later re-add in the same frame creates
                // a fresh component.
                Object.DestroyImmediate(effect);
            }
        }

        public override string GetModName() => Plugin.ModInitials;
    }
}
