/*
 * Declares a one-method contract, BooksReset, that effect classes can implement.
 */
namespace RedRisingCards.Effects
{
    internal interface IBooksReset
    {
        void BooksReset();
    }
}
