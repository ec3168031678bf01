/*
 * Plain data types describe a map as pieces with optional keyframes, ropes, spawns and image
 * layers, and the MK helpers build them from short positional calls. MapKitMap gathers these
 * arrays together with its size and reference fields. MK.L also turns a packed colour integer into
 * a Unity Color for a layer's tint.
 */
using UnityEngine;

namespace RedRisingCards.Maps
{
    internal sealed class MapKitLayer
    {
        public int Kind, Order, Motion;
        public string File;
        public float X, Y, W, H, Rot, M1, M2, M3;
        /// <summary>
        /// Defaults to opaque white, which is also what L produces when rgba is left at its default
        /// 0xFFFFFFFF.
        /// </summary>
        public Color Tint = Color.white;
        /// <summary>
        /// Starts at -1, the same default that L passes when no piece argument is given.
        /// </summary>
        public int Piece = -1;
    }

    internal sealed class MapKitMap
    {
        public string Key, Id, Name, DressId;
        public int WidthPx, HeightPx, ViewportPx, ObjectCount;
        public float RefX, RefY;
        public bool HideThemeParticles;
        /// <summary>
        /// Every array starts empty rather than null, so a map built without pieces, ropes, spawns
        /// or layers can still be looped over.
        /// </summary>
        public MapKitPiece[] Pieces = new MapKitPiece[0];
        public MapKitRope[] Ropes = new MapKitRope[0];
        public MapKitSpawn[] Spawns = new MapKitSpawn[0];
        public MapKitLayer[] Layers = new MapKitLayer[0];
        public int RefObject = -1;
    }

    internal sealed class MapKitPiece
    {
        public int Kind;
        public float X, Y, W, H, Rot;
        public bool Damageable;
        /// <summary>
        /// Stays null unless keys are passed, because P's keys parameter defaults to null; code
        /// that reads Keys has to allow for that.
        /// </summary>
        public MapKitKey[] Keys;
    }

    internal sealed class MapKitKey
    {
        public float X, Y, W, H, Rot, Duration;
        public int Curve;
    }

    internal sealed class MapKitSpawn { public int Id, Team; public float X, Y; }
    internal sealed class MapKitRope { public float X1, Y1, X2, Y2; }

    internal static class MK
    {
        internal static MapKitPiece P(int kind, float x, float y, float w, float h, float rot, MapKitKey[] keys = null, bool damageable = true) =>
            new() { Kind = kind, X = x, Y = y, W = w, H = h, Rot = rot, Keys = keys, Damageable = damageable };

        internal static MapKitKey K(float x, float y, float w, float h, float rot, float duration, int curve) =>
            new() { X = x, Y = y, W = w, H = h, Rot = rot, Duration = duration, Curve = curve };

        internal static MapKitSpawn S(int id, int team, float x, float y) => new() { Id = id, Team = team, X = x, Y = y };
        internal static MapKitRope R(float x1, float y1, float x2, float y2) => new() { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };

        /// <summary>
        /// Each channel is one byte, shifted down and divided by 255: 0xFF8000FF gives (1, about
        /// 0.502, 0, 1).
        /// </summary>
        internal static MapKitLayer L(int kind, string file, float x, float y, float w, float h, float rot,
            int order, uint rgba = 0xFFFFFFFFu, int piece = -1, int motion = 0,
            float m1 = 0, float m2 = 0, float m3 = 0)
        {
            // rgba is 0xRRGGBBAA.
            return new MapKitLayer { Kind = kind, File = file, X = x, Y = y, W = w, H = h, Rot = rot,
                Order = order, Piece = piece, Motion = motion, M1 = m1, M2 = m2, M3 = m3,
                Tint = new Color(
                    ((rgba >> 24) & 0xFF) / 255f,
                    ((rgba >> 16) & 0xFF) / 255f,
                    ((rgba >> 8) & 0xFF) / 255f,
                    (rgba & 0xFF) / 255f) };
        }
    }
}
