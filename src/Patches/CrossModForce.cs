/*
 * Stores a tag in a process-wide AppDomain data slot under a fixed key to mark one card object as
 * already forced. The tag joins Time.frameCount and the object's instance ID, so it matches only
 * that object in the same frame. Each Mark overwrites the previous tag. Failures on either side
 * are swallowed, and a failed read counts as not taken.
 */
using System;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Frame-scoped marker, shared across mods through AppDomain data, for a card already forced into a guaranteed slot.
    /// </summary>
    internal static class CrossModForce
    {
        private const string Key = "dalvovik.rounds.guaranteeForced";

        private static string Tag(GameObject card) => Time.frameCount + ":" + card.GetInstanceID();

        internal static bool TakenByOther(GameObject result)
        {
            if (result == null)
            {
                return false;
            }

            try
            {
                return AppDomain.CurrentDomain.GetData(Key) is string tag && tag == Tag(result);
            }
            catch
            {
                return false;
            }
        }

        internal static void Mark(GameObject result)
        {
            if (result == null)
            {
                return;
            }

            try
            {
                AppDomain.CurrentDomain.SetData(Key, Tag(result));
            }
            catch
            {
            }
        }
    }
}
