using RedRisingCards.Util;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace RedRisingCards.Maps
{
    /// <summary>
    /// Integer ids for map piece kinds; they are plain ints, so stored values must stay fixed.
    /// </summary>
    internal static class MapKitKind { internal const int Ground = 0; internal const int GroundCircle = 1; internal const int Box = 2; internal const int BoxDestructible = 3; internal const int Saw = 4; internal const int SawDynamic = 5; internal const int Ball = 6; }
    /// <summary>
    /// Layer ids and motion ids share one class and overlap in value, so Base and None are both 0
    /// and Back and Spin both 1.
    /// </summary>
    internal static class MapKitLayerKind { internal const int Base = 0; internal const int Back = 1; internal const int Paint = 3; internal const int Skin = 4; internal const int Front = 5; internal const int None = 0; internal const int Spin = 1; internal const int Bob = 2; internal const int Sway = 3; internal const int Flicker = 4; internal const int Drift = 5; internal const int Pulse = 6; }
}
