/*
 * Declares an empty StackingEffect subclass that has no members of its own.
 */
namespace RedRisingCards.Effects
{
    public class ReaperScytheForm : StackingEffect
    {
    }
}
