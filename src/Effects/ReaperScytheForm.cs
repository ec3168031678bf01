namespace RedRisingCards.Effects
{
    public class ReaperScytheForm : StackingEffect
    {
        public ReaperScytheForm()
        {
        }
    }
}
