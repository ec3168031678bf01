/*
 * Names the slot positions in the weapon indicator state array, so that code reading and writing
 * that array agrees on where each value is stored.
 */
namespace RedRisingCards.Weapons {
    // Slot indices of the weapon indicator state array.
    internal static class WeaponKitState {
        internal const int Mode = 0;
        internal const int Shown = 1;
        internal const int Fill = 2;
        internal const int Lit = 3;
        internal const int Total = 4;
        internal const int Ring = 5;
        internal const int R = 6;
        internal const int G = 7;
        internal const int B = 8;
        internal const int A = 9;
        internal const int Pulse = 10;
        internal const int Shape = 11;
        internal const int Source = 12;
        internal const int Priority = 13;
        internal const int HideAmmo = 14;
        internal const int AutoHide = 15;
        internal const int HideModel = 16;
        internal const int Lift = 17;
        /// <summary>
        /// Length is 24, but the named slots stop at 17, so indices 18 to 23 have no name here.
        /// </summary>
        internal const int Length = 24;
    }
}
