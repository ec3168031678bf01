using System;
using UnityEngine;

namespace RedRisingCards.Core {
    internal static class Technique {
        // The held gun's effective damage multiplier: its base damage times its bullet
        // damage multiplier. No gun counts as 1.
        internal static float DamageScale(Gun g) {
            if (g == null) return 1f;
            // The result is clamped so a negative product gives 0 rather than a negative scale.
            // For example, 0.5 damage times a 2 multiplier gives 1.
            return Mathf.Max(0f, g.damage * g.bulletDamageMultiplier);
        }
        internal static float DamageScale(Player p) {
            // A missing player, data or weapon handler falls through to the null-gun case and
            // yields 1.
            var gun = (p != null && p.data != null && p.data.weaponHandler != null)
                ? p.data.weaponHandler.gun : null;
            return DamageScale(gun);
        }

        // True when a collider belongs to a held gun.
        internal static bool IsGun(Collider2D c) {
            // This also matches colliders on any child of the Holdable object.
            return c != null && c.GetComponentInParent<Holdable>() != null;
        }
    }

    // An Unstoppable bullet carries a marker child on its GameObject, with a nested
    // "CollapsesDomains" child if its spell collapses domains.
    internal static class Unstoppable {
        internal const string Marker = "DalvovikUnstoppable";
        // Nested under Marker on the bullet GameObject.
        internal const string DomainFlag = "CollapsesDomains";

        // AppDomain data key holding the current depth counter.
        private const string DepthKey = "dalvovik.unstoppable.depth";

        internal static bool Is(GameObject bullet) {
            return bullet != null && bullet.transform.Find(Marker) != null;
        }
        internal static bool Is(Component c) { return c != null && Is(c.gameObject); }
        internal static bool CollapsesDomains(GameObject bullet) {
            if (bullet == null) return false;
            var m = bullet.transform.Find(Marker);
            return m != null && m.Find(DomainFlag) != null;
        }

        // Stamp the marker onto a bullet; calling it again is a harmless re-stamp.
        internal static void TagBullet(GameObject bullet, bool collapsesDomains) {
            if (bullet == null) return;
            var marker = bullet.transform.Find(Marker);
            if (marker == null) {
                var go = new GameObject(Marker);
                go.transform.SetParent(bullet.transform, false);
                marker = go.transform;
            }
            // Passing false later never removes an existing DomainFlag child.
            if (collapsesDomains && marker.Find(DomainFlag) == null) {
                var df = new GameObject(DomainFlag);
                df.transform.SetParent(marker, false);
            }
        }

        // True while the depth counter is above zero. Re-entrant via a simple counter.
        internal static bool Damaging {
            get {
                try {
                    // The counter lives in AppDomain data, so every assembly in the domain shares
                    // it through the same key.
                    var d = AppDomain.CurrentDomain.GetData(DepthKey);
                    // A value of any type other than int reads as not damaging.
                    return (d is int n) && n > 0;
                } catch (Exception) { return false; }
            }
        }
        /// <summary>
        /// Calls must be paired with End, since the counter only returns to zero after as many End
        /// calls.
        /// </summary>
        internal static void Begin() { Shift(+1); }
        internal static void End()   { Shift(-1); }
        private static void Shift(int by) {
            try {
                var d = AppDomain.CurrentDomain.GetData(DepthKey);
                int n = (d is int i) ? i : 0;
                // Clamping at 0 keeps an extra End from driving the count negative and hiding the
                // next Begin.
                AppDomain.CurrentDomain.SetData(DepthKey, Mathf.Max(0, n + by));
            } catch (Exception) { }
        }
    }
}
