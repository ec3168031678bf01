/*
 * Builds the Olympus map as a single MapKitMap: Build sets the header fields, then fills pieces,
 * ropes, spawns, breakables, pads and layers, and returns the map. The layout is symmetric about x
 * = 0, and every off-centre piece and spawn has a twin at the negated x.
 */
using MapsExtended;

namespace RedRisingCards.Maps.Gen {
[MapKitData]
internal static class OlympusMap {
    internal static MapKitMap Build() {
        // RefObject 0 and RefY -14.925 match the first entry of Pieces, the wide piece at (0,
        // -14.925).
        var m = new MapKitMap {
            Key = "olympus", Id = "dalvovik.rr.olympus.v3", Name = "Olympus", DressId = null,
            WidthPx = 1620, HeightPx = 911, ViewportPx = 911, ObjectCount = 21,
            RefObject = 0, RefX = 0f, RefY = -14.925f, HideThemeParticles = true,
            PadColor = MK.C(0xD2A04AFFu),
        };
        // Of the seventeen entries, indices 0, 6 and 8 sit on x = 0, and each other entry below
        // index 10 is mirrored by a later entry with negated x (1↔10, 7↔15, 9↔16).
        m.Pieces = new[] {
            MK.P(0,x:0f,y:-14.925f,w:60f,h:3.85f,c:0f,dn:null,d:true),
            MK.P(0,x:-26f,y:-10.8f,w:8f,h:4.4f,c:0f,dn:null,d:true),
            MK.P(0,x:-16f,y:-5.5f,w:8f,h:1.4f,c:0f,dn:null,d:true),
            MK.P(0,x:-17.8f,y:-7f,w:1.4f,h:1.6f,c:0f,dn:null,d:true),
            MK.P(0,x:-5.25f,y:-1.7f,w:5.5f,h:1.4f,c:0f,dn:null,d:true),
            MK.P(0,x:-4.5f,y:-12.2f,w:2f,h:1.6f,c:0f,dn:null,d:true),
            MK.P(0,x:0f,y:2.5f,w:12.8f,h:1f,c:0f,dn:null,d:true),
            MK.P(0,x:-15.3f,y:-3.2f,w:1.4f,h:3.2f,c:0f,dn:null,d:true),
            MK.P(0,x:0f,y:-1.7f,w:5f,h:1.4f,c:0f,dn:null,d:true),
            MK.P(0,x:-10f,y:-12.7f,w:1.6f,h:0.6f,c:0f,dn:null,d:true),
            MK.P(0,x:26f,y:-10.8f,w:8f,h:4.4f,c:0f,dn:null,d:true),
            MK.P(0,x:16f,y:-5.5f,w:8f,h:1.4f,c:0f,dn:null,d:true),
            MK.P(0,x:17.8f,y:-7f,w:1.4f,h:1.6f,c:0f,dn:null,d:true),
            MK.P(0,x:5.25f,y:-1.7f,w:5.5f,h:1.4f,c:0f,dn:null,d:true),
            MK.P(0,x:4.5f,y:-12.2f,w:2f,h:1.6f,c:0f,dn:null,d:true),
            MK.P(0,x:15.3f,y:-3.2f,w:1.4f,h:3.2f,c:0f,dn:null,d:true),
            MK.P(0,x:10f,y:-12.7f,w:1.6f,h:0.6f,c:0f,dn:null,d:true),
        };
        m.Ropes = new MapKitRope[0];
        m.Spawns = new[] { MK.S(0,0,-23.8f,-7.45f), MK.S(1,1,23.8f,-7.45f), MK.S(2,0,-3.6f,4f), MK.S(3,1,3.6f,4f) };
        // The first arguments 7 and 15 match the ±15.3 mirror pair in Pieces and share a name and
        // colour. 8 matches the centre piece at y -1.7.
        m.Breaks = new[] {
            MK.Brk(7,x:165f,y:-1f,n:"brk0",bm:true,cm:0x664625FFu),
            MK.Brk(8,x:165f,y:-1f,n:"brk1",bm:true,cm:0x607085FFu),
            MK.Brk(15,x:165f,y:-1f,n:"brk0",bm:true,cm:0x664625FFu),
        };
        m.Pads = new[] { MK.Pad(9,x:184.518f,y:12f,n:"pad0",r:0.5f), MK.Pad(16,x:184.518f,y:12f,n:"pad0",r:0.5f) };
        // The first layer's 480 by 269.9259 keeps the 1620:911 aspect of WidthPx and HeightPx,
        // since 480 × 911 / 1620 ≈ 269.926.
        m.Layers = new[] {
            MK.L(0,null,0f,0f,480f,269.9259f,0f,0,0x231C37FFu,-1,0,0f,0f,0f),
            MK.L(1,"bg",0f,0f,66f,39.7407f,0f,0,0xFFFFFFFFu,-1,0,0f,0f,0f),
            MK.L(1,"temple",0f,3f,15.6f,9.2f,0f,100,0xFFFFFFFFu,-1,0,0f,0f,0f),
            MK.L(3,"paint",0f,-6.925f,60.6f,20.45f,0f,0,0xFFFFFFFFu,-1,0,0f,0f,0f),
        };
        return m;
    }
}
}
