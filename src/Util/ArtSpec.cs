/*
 * Declares one shared lookup from string keys to Layer arrays, initially empty.
 */
using System.Collections.Generic;

namespace RedRisingCards.Util
{
    internal static partial class ArtSpec
    {
        /// <summary>
        /// Readonly fixes only the reference; entries can still change, and keys match
        /// case-sensitively.
        /// </summary>
        internal static readonly Dictionary<string, Layer[]> Cards = new Dictionary<string, Layer[]>();
    }
}
