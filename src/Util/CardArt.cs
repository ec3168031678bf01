using System.Collections.Generic;
using UnityEngine;

namespace RedRisingCards.Util
{
    /// <summary>One layer of a card's art in the ArtSpec table.</summary>
    internal sealed class Layer
    {
    }

    /// <summary>
    /// The card art objects. The art itself is not shipped, so each card gets a blank placeholder
    /// object named for its key.
    /// </summary>
    internal static class CardArt
    {
        private static readonly Dictionary<string, GameObject> Made = new Dictionary<string, GameObject>();

        internal static GameObject Get(string key)
        {
            if (Made.TryGetValue(key, out GameObject art) && art != null) return art;
            art = new GameObject("RR_Art_" + key);
            Object.DontDestroyOnLoad(art);
            art.SetActive(false);
            Made[key] = art;
            return art;
        }
    }
}
