// Stand-in for Photon PUN: offline only. Every PhotonView is the local player's (IsMine),
// OfflineMode is true and InRoom false. Views get ids as they wake and Find resolves them.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun {
    public static class PhotonNetwork {
        public static bool OfflineMode { get; set; } = true;
        public static bool InRoom => false;
        public static void Destroy(GameObject go) => Object.Destroy(go);
    }

    public class PhotonView : MonoBehaviour {
        private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();
        private static int nextId = 1000;
        public int ViewID { get; private set; }
        public bool IsMine => true;
        private void Awake() { ViewID = nextId++; Views[ViewID] = this; }
        private void OnDestroy() { Views.Remove(ViewID); }
        public static PhotonView Find(int viewID) => Views.TryGetValue(viewID, out var v) && v != null ? v : null;
    }
}
