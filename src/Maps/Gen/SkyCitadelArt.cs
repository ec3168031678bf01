/*
 * Describes the Sky Citadel arena as data. Each Build call creates a new MapKitMap and fills in
 * identifiers, pixel dimensions and a reference point. It also fills in the solid pieces, the
 * spawn points and the decorative layers, and leaves the rope list empty. Most pieces, spawns and
 * decorations come in pairs mirrored across x = 0. Coordinates that appear in more than one list
 * must be kept in step by hand.
 */
using UnityEngine;

namespace RedRisingCards.Maps.Gen
{
    [MapKitData]
    internal static class SkyCitadelArt
    {
        internal static MapKitMap Build()
        {
            MapKitMap m = new MapKitMap();
            m.Key = "sky_citadel"; m.Id = "lel.rr.sky_citadel.v1"; m.Name = "Sky Citadel"; m.DressId = "lel.rr.skycitadel.v2";
            // ViewportPx matches HeightPx here; 2700 × 1520 is the aspect ratio the first layer
            // copies.
            m.WidthPx = 2700; m.HeightPx = 1520; m.ViewportPx = 1520; m.ObjectCount = 51;
            // RefX and RefY repeat the position of piece 0, the 26 × 4 entry at (0, -12), which
            // RefObject also names.
            m.RefObject = 0; m.RefX = 0f; m.RefY = -12f; m.HideThemeParticles = true;
            // Each left-hand entry has a right-hand twin with the first coordinate negated and any
            // ±45 value sign-flipped; entries centred on x = 0 have no twin.
            m.Pieces = new MapKitPiece[] {
                MK.P(0, 0f, -12f, 26f, 4f, 0f, null, true),
                MK.P(0, 0f, -16.5f, 9f, 9f, 45f, null, true),
                MK.P(0, -6f, -15f, 5f, 5f, 45f, null, true),
                MK.P(0, 6f, -15f, 5f, 5f, -45f, null, true),
                MK.P(0, -8f, 2f, 4f, 12f, 0f, null, true),
                MK.P(0, 8f, 2f, 4f, 12f, 0f, null, true),
                MK.P(0, 0f, 4.25f, 12f, 1.5f, 0f, null, true),
                MK.P(0, -5.4f, 2.8f, 2f, 2f, 45f, null, true),
                MK.P(0, 5.4f, 2.8f, 2f, 2f, -45f, null, true),
                MK.P(0, 0f, -9.4f, 3.5f, 1.2f, 0f, null, true),
                MK.P(0, 0f, -3.3f, 4f, 0.6f, 0f, null, true),
                MK.P(0, -11.6f, -4.3f, 3.2f, 0.6f, 0f, null, true),
                MK.P(0, 11.6f, -4.3f, 3.2f, 0.6f, 0f, null, true),
                MK.P(0, 0f, 13.5f, 8f, 1f, 0f, null, true),
                MK.P(0, -36f, -12f, 16f, 4f, 0f, null, true),
                MK.P(0, 36f, -12f, 16f, 4f, 0f, null, true),
                MK.P(0, -36f, -16.5f, 8f, 8f, 45f, null, true),
                MK.P(0, 36f, -16.5f, 8f, 8f, -45f, null, true),
                MK.P(0, -31f, -14.5f, 4f, 4f, 45f, null, true),
                MK.P(0, 31f, -14.5f, 4f, 4f, -45f, null, true),
                MK.P(0, -23.25f, -10.3f, 9.5f, 0.6f, 0f, null, true),
                MK.P(0, 23.25f, -10.3f, 9.5f, 0.6f, 0f, null, true),
                MK.P(0, -14.25f, -10.3f, 2.5f, 0.6f, 0f, null, true),
                MK.P(0, 14.25f, -10.3f, 2.5f, 0.6f, 0f, null, true),
                MK.P(0, -31f, -4.3f, 3f, 0.6f, 0f, null, true),
                MK.P(0, 31f, -4.3f, 3f, 0.6f, 0f, null, true),
                MK.P(0, -23f, -5f, 9f, 2f, 0f, null, true),
                MK.P(0, 23f, -5f, 9f, 2f, 0f, null, true),
                MK.P(0, -15.85f, -4.25f, 5.3f, 0.5f, 0f, null, true),
                MK.P(0, 15.85f, -4.25f, 5.3f, 0.5f, 0f, null, true),
                MK.P(0, -38f, 1f, 10f, 2f, 0f, null, true),
                MK.P(0, 38f, 1f, 10f, 2f, 0f, null, true),
                MK.P(0, -26f, 7f, 7f, 2f, 0f, null, true),
                MK.P(0, 26f, 7f, 7f, 2f, 0f, null, true),
                MK.P(0, -16.25f, 7.75f, 12.5f, 0.5f, 0f, null, true),
                MK.P(0, 16.25f, 7.75f, 12.5f, 0.5f, 0f, null, true),
                MK.P(0, -33f, 12f, 5f, 1f, 0f, null, true),
                MK.P(0, 33f, 12f, 5f, 1f, 0f, null, true),
                MK.P(0, -46.5f, -2f, 1.5f, 10f, 0f, null, true),
                MK.P(0, 46.5f, -2f, 1.5f, 10f, 0f, null, true),
                MK.P(2, -3.9f, -9.25f, 1.5f, 1.5f, 0f, null, true),
                MK.P(2, 3.9f, -9.25f, 1.5f, 1.5f, 0f, null, true),
                MK.P(2, -30.5f, -9.25f, 1.5f, 1.5f, 0f, null, true),
                MK.P(2, 30.5f, -9.25f, 1.5f, 1.5f, 0f, null, true),
                MK.P(2, 0f, 14.65f, 1.3f, 1.3f, 0f, null, true),
            };
            // No ropes on this map; the array is empty rather than unset.
            m.Ropes = new MapKitRope[] {
            };
            // The first number runs 0–5, and the second is 0 for each spawn at negative x and 1
            // for its mirrored twin at positive x.
            m.Spawns = new MapKitSpawn[] {
                MK.S(0, 0, -38f, -8.5f),
                MK.S(1, 1, 38f, -8.5f),
                MK.S(2, 0, -38f, 3.5f),
                MK.S(3, 1, 38f, 3.5f),
                MK.S(4, 0, -25f, 9.5f),
                MK.S(5, 1, 25f, 9.5f),
            };
            m.Layers = new MapKitLayer[] {
                MK.L(0, null, 0f, 0f, 800f, 450.3704f, 0f, 0, 201591551, -1, 0, 0f, 0f, 0f),
                MK.L(1, "bg", 0f, 0f, 106f, 62.2963f, 0f, 0, uint.MaxValue, -1, 0, 0f, 0f, 0f),
                MK.L(1, "cloud_tops", 0f, -26.5f, 108f, 6f, 0f, 100, 4294967231, -1, 2, 0.25f, 9f, 0f),
                MK.L(1, "puff", -30f, -20f, 12f, 4.8f, 0f, 101, 4294967193, -1, 5, 0.5f, 40f, 0f),
                MK.L(1, "puff", 25f, -21.5f, 14f, 5.6f, 0f, 102, 4294967193, -1, 5, 0.35f, 40f, 7f),
                MK.L(1, "puff", 0f, -19.5f, 10f, 4f, 0f, 103, 4294967193, -1, 5, 0.42f, 40f, 14f),
                MK.L(1, "puff", -22f, 13f, 9f, 3.6f, 0f, 104, 4294967193, -1, 5, 0.3f, 40f, 21f),
                MK.L(1, "puff", 40f, 17f, 8f, 3.2f, 0f, 105, 4294967193, -1, 5, 0.25f, 40f, 28f),
                MK.L(1, "banner", -2.7f, 0.75f, 1.7f, 5.5f, 0f, 106, 4294967282, -1, 3, 2.5f, 4.2f, 0f),
                MK.L(1, "banner", 2.7f, 0.75f, 1.7f, 5.5f, 0f, 107, 4294967282, -1, 3, 2.5f, 4.5f, 1.1f),
                MK.L(1, "banner", -19f, 5.2f, 1.7f, 4.6f, 0f, 108, 4294967282, -1, 3, 2.5f, 4.8f, 2.2f),
                MK.L(1, "banner", -13.6f, 5.2f, 1.7f, 4.6f, 0f, 109, 4294967282, -1, 3, 2.5f, 4.2f, 3.3f),
                MK.L(1, "banner", 13.6f, 5.2f, 1.7f, 4.6f, 0f, 110, 4294967282, -1, 3, 2.5f, 4.5f, 4.4f),
                MK.L(1, "banner", 19f, 5.2f, 1.7f, 4.6f, 0f, 111, 4294967282, -1, 3, 2.5f, 4.8f, 5.5f),
                MK.L(1, "lantern", -13f, 1.5f, 2.2f, 2.2f, 0f, 112, 4294967270, -1, 2, 0.35f, 3f, 0f),
                MK.L(1, "lantern", 13f, 1.5f, 2.2f, 2.2f, 0f, 113, 4294967270, -1, 2, 0.35f, 3.4f, 0.9f),
                MK.L(1, "lantern", -4.5f, 10f, 2.2f, 2.2f, 0f, 114, 4294967270, -1, 2, 0.35f, 3.8f, 1.8f),
                MK.L(1, "lantern", 4.5f, 10f, 2.2f, 2.2f, 0f, 115, 4294967270, -1, 2, 0.35f, 4.2f, 2.7f),
                MK.L(1, "lantern", -31f, 6.5f, 2.2f, 2.2f, 0f, 116, 4294967270, -1, 2, 0.35f, 4.6f, 3.6f),
                MK.L(1, "lantern", 31f, 6.5f, 2.2f, 2.2f, 0f, 117, 4294967270, -1, 2, 0.35f, 5f, 4.5f),
                MK.L(3, "paint", 0f, -4.432f, 95.1f, 37.464f, 0f, 0, uint.MaxValue, -1, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -3.9f, -9.25f, 1.5f, 1.5f, 0f, 0, uint.MaxValue, 40, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 3.9f, -9.25f, 1.5f, 1.5f, 0f, 0, uint.MaxValue, 41, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", -30.5f, -9.25f, 1.5f, 1.5f, 0f, 0, uint.MaxValue, 42, 0, 0f, 0f, 0f),
                MK.L(4, "skin0", 30.5f, -9.25f, 1.5f, 1.5f, 0f, 0, uint.MaxValue, 43, 0, 0f, 0f, 0f),
                MK.L(4, "skin1", 0f, 14.65f, 1.3f, 1.3f, 0f, 0, uint.MaxValue, 44, 0, 0f, 0f, 0f),
                MK.L(5, "wisp", -40f, -24f, 18f, 5f, 0f, 0, 4294967091, -1, 5, 0.4f, 24f, 0f),
                MK.L(5, "wisp", 38f, -25f, 18f, 5f, 0f, 1, 4294967086, -1, 5, -0.3f, 24f, 8f),
            };
            return m;
        }
    }
}
