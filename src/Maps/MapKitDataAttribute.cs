/*
 * Marker attribute with no members, usable only on classes.
 */
using System;

namespace RedRisingCards.Maps
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class MapKitDataAttribute : Attribute { }
}
