// Stand-in for the Maps Extended plug-in: the map data types that a map is built from and
// serialized as, holding what they are given, and a plug-in class under Maps Extended's GUID that
// the host loads beside the mod.
using BepInEx;
using UnityEngine;

namespace MapsExt {
    public class CustomMapSettings {
        public Vector2 MapSize { get; set; }
        public int ViewportHeight { get; set; }
        public CustomMapSettings() { }
        public CustomMapSettings(Vector2 mapSize, int viewportHeight) { MapSize = mapSize; ViewportHeight = viewportHeight; }
    }

    public class CustomMap {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public CustomMapSettings Settings { get; set; }
        public MapsExt.MapObjects.MapObjectData[] MapObjects { get; set; }
        public CustomMap() { }
        public CustomMap(string id, string name, string version, CustomMapSettings settings, MapsExt.MapObjects.MapObjectData[] mapObjects) {
            Id = id; Name = name; Version = version; Settings = settings; MapObjects = mapObjects;
        }
    }

    [BepInPlugin("io.olavim.rounds.mapsextended", "MapsExtended", "1.4.2")]
    public class MapsExtended : BaseUnityPlugin { }
}

namespace MapsExt.Properties {
    public class PositionProperty { public float X { get; set; } public float Y { get; set; } public PositionProperty() { } public PositionProperty(float x, float y) { X = x; Y = y; } }
    public class ScaleProperty { public float X { get; set; } public float Y { get; set; } public ScaleProperty() { } public ScaleProperty(float x, float y) { X = x; Y = y; } }
    public class RotationProperty { public float Angle { get; set; } public RotationProperty() { } public RotationProperty(float angle) { Angle = angle; } }
    public class SpawnIDProperty { public int Id { get; set; } public int TeamId { get; set; } public SpawnIDProperty() { } public SpawnIDProperty(int id, int teamId) { Id = id; TeamId = teamId; } }
}

namespace MapsExt.MapObjects {
    using MapsExt.Properties;

    public abstract class MapObjectData {
        public string MapObjectId { get; set; }
        public bool Active { get; set; } = true;
    }

    public abstract class SpatialMapObjectData : MapObjectData {
        public PositionProperty Position { get; set; } = new PositionProperty();
        public ScaleProperty Scale { get; set; } = new ScaleProperty(2f, 2f);
        public RotationProperty Rotation { get; set; } = new RotationProperty();
    }

    public class GroundData : SpatialMapObjectData { }
    public class BoxData : SpatialMapObjectData { }

    public class SpawnData : MapObjectData {
        public SpawnIDProperty Id { get; set; } = new SpawnIDProperty();
        public PositionProperty Position { get; set; } = new PositionProperty();
    }
}
