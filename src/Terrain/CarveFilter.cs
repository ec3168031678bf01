/*
 * Defines a two-value enum, All or ThinOnly, for choosing carve filtering.
 */
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Terrain
{
    public enum CarveFilter { All, ThinOnly }
}
