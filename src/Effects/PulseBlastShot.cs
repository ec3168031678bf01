using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Marker on a Pulse blast shot; <see cref="Used"/> records that its blast has been spent.
    /// </summary>
    public class PulseBlastShot : MonoBehaviour
    {
        /// <summary>
        /// Set once the shot's blast has gone off, so the shot does not trigger it again.
        /// </summary>
        internal bool Used;
    }
}
