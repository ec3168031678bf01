using Photon.Pun;
using UnityEngine;

namespace RedRisingCards.Util
{
    /// <summary>
    /// Player lookups shared by the cards: who is simulated on this machine, whether anyone else
    /// is in the game, players by id, and body size.
    /// </summary>
    internal static class Players
    {
        /// <summary>
        /// True only in an online room. Handlers have already run locally when this is checked,
        /// so offline they must not be sent again.
        /// </summary>
        internal static bool Networked => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom;

        /// <summary>
        /// True when this machine controls the character; with no PhotonView the player is
        /// treated as local, which covers offline play.
        /// </summary>
        internal static bool IsLocal(CharacterData data)
        {
            return data != null && (data.view == null || data.view.IsMine);
        }

        /// <summary>The player with that id, or null.</summary>
        internal static Player ById(int playerID)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return null;
            foreach (Player p in pm.players)
            {
                if (p != null && p.playerID == playerID) return p;
            }
            return null;
        }

        /// <summary>
        /// Body radius in world units (about 0.65 at default size): the half width of the
        /// player's collider, or of its scaled body when it has none.
        /// </summary>
        internal static float Radius(Player player)
        {
            if (player == null) return 0f;
            Collider2D col = player.data != null ? player.data.mainCol : null;
            if (col != null) return col.bounds.extents.x;
            return 0.54f * Mathf.Abs(player.transform.lossyScale.x);
        }
    }
}
