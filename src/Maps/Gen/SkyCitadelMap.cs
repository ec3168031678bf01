/*
 * Supplies the data for one custom map as a single MapKitMap, built in one expression, which
 * MapKitPads and other MapKit code read later. Its Key names the pad host object and keys texture
 * acquire and release. Its Name appears in pad log lines. PadColor tints caps whose pad has no
 * texture file. ObjectCount is checked against the number of object ids found on the map; if both
 * are set and differ, MapKitPads turns the pads off with a warning.
 */
namespace RedRisingCards.Maps.Gen
{
    /// <summary>
    /// Sky Citadel: a mirrored map with a moving platform on each side, four spawns, one jump pad and its drawn layers.
    /// </summary>
    [MapKitData]
    internal static class SkyCitadelMap
    {
        /// <summary>
        /// Each call builds and returns a new MapKitMap, so a caller that edits the result does not
        /// change what the next call returns. Pad entries whose Piece index falls outside Pieces,
        /// or outside the objects found on the map, are skipped by MapKitPads with a warning.
        /// </summary>
        internal static MapKitMap Build()
        {
            // The layout is mirrored: each piece left of x=0 has a twin at the same y and size
            // with x negated, and the remaining four pieces sit at x=0. The two keyframed pieces,
            // indices 9 and 15, repeat their own x, y and size in their keyframes and change only
            // y, between -9.9 and -1.9. The two skin0 layers end with 9 and 15, matching those
            // piece indices.
            return new MapKitMap
            {
                Key = "sky_citadel",
                Id = "lel.rr.sky_citadel.v3",
                Name = "Sky Citadel",
                DressId = null,
                WidthPx = 1620, HeightPx = 911,
                ViewportPx = 911,
                ObjectCount = 20,
                RefObject = 0, RefX = 0f, RefY = -9.5f,
                HideThemeParticles = true,
                PadColor = MK.C(0xD6A84CFFu),
                Pieces = new[]
                {
                    MK.P( 0,  0.000f, -9.500f, 15.000f,  5.800f, 0f),
                    MK.P( 0,  0.000f,-13.800f,  8.400f,  2.800f, 0f),
                    MK.P( 0,  0.000f,-7.200f, 22.000f,  2.400f, 0f),
                    MK.P( 0, -9.250f, -3.750f,  3.500f,  4.500f, 0f),
                    MK.P( 0, -4.800f,  2.600f,  4.400f,  0.800f, 0f),
                    MK.P( 0,  0.000f, -5.700f,  2.400f,  0.600f, 0f),
                    MK.P( 0, -24.250f,-10.500f,  9.500f,  2f, 0f),
                    MK.P( 0, -24.400f,-12.950f,  6f,  2.900f, 0f),
                    MK.P( 0, -24.300f,-15.400f,  2.600f,  2f, 0f),
                    MK.P( 0, -15.250f, -9.900f,  3.500f,  0.800f, 0f, new[]
                    {
                        MK.K(-15.250f, -9.900f, 3.500f, 0.800f, 0f, 1f, 0),
                        MK.K(-15.250f, -9.900f, 3.500f, 0.800f, 0f, 1.3f, 0),
                        MK.K(-15.250f, -1.900f, 3.500f, 0.800f, 0f, 2.6f, 3),
                        MK.K(-15.250f, -1.900f, 3.500f, 0.800f, 0f, 1.3f, 0),
                        MK.K(-15.250f, -9.900f, 3.500f, 0.800f, 0f, 2.6f, 3),
                    }),
                    MK.P( 0,  9.250f, -3.750f,  3.500f,  4.500f, 0f),
                    MK.P( 0,  4.800f,  2.600f,  4.400f,  0.800f, 0f),
                    MK.P( 0,  24.250f,-10.500f,  9.500f,  2f, 0f),
                    MK.P( 0,  24.400f,-12.950f,  6f,  2.900f, 0f),
                    MK.P( 0,  24.300f,-15.400f,  2.600f,  2f, 0f),
                    MK.P( 0,  15.250f, -9.900f,  3.500f,  0.800f, 0f, new[]
                    {
                        MK.K(15.250f, -9.900f, 3.500f, 0.800f, 0f, 1f, 0),
                        MK.K(15.250f, -9.900f, 3.500f, 0.800f, 0f, 1.3f, 0),
                        MK.K(15.250f, -1.900f, 3.500f, 0.800f, 0f, 2.6f, 3),
                        MK.K(15.250f, -1.900f, 3.500f, 0.800f, 0f, 1.3f, 0),
                        MK.K(15.250f, -9.900f, 3.500f, 0.800f, 0f, 2.6f, 3),
                    }),
                },
                Ropes = new MapKitRope[0],
                Spawns = new[]
                {
                    MK.S(0,  0,-24.200f, -8.400f),     // team A
                    MK.S(1,  1,24.200f, -8.400f),     // team B
                    MK.S(2,  0,-5.000f, -4.900f),     // team A
                    MK.S(3,  1,5.000f, -4.900f),     // team B
                },
                Pads = new[]
                {
                    MK.Pad(5, 156.753f, 10f, "pad0", 0.5f),
                },
                Layers = new[]
                {
                    MK.L(0, null,  0.000f, 0.000f,480.000f,269.9259f,0f, 0,0x100E13FFu),
                    MK.L(1, "bg", 0.000f, 0.000f,66.000f,39.7407f,0f, 0,0xffffffffu),
                    MK.L(1, "banner",-4.800f, 0.150f,1.200f, 4.000f,0f, 100,0xffffffffu),
                    MK.L(1, "banner", 4.800f, 0.150f,-1.200f, 4.000f,0f, 101,0xffffffffu),
                    MK.L(3, "paint",0.000f,-6.700f,58.600f, 20.000f,0f, 0,0xffffffffu),
                    MK.L(4, "skin0", -15.250f, -9.900f,  3.500f,  0.800f, 0f,0,0xffffffffu, 9),
                    MK.L(4, "skin0",  15.250f, -9.900f,  3.500f,  0.800f, 0f,0,0xffffffffu, 15),
                },
            };
        }
    }
}
