using System.IO;
using System.Collections.Generic;
using System.Reflection;
using MapsExt;
using MapsExt.MapObjects;
using MapsExt.Properties;
using Sirenix.Serialization;
using UnityEngine;

namespace RedRisingCards.Maps
{
    // "Sky Citadel" built as a MapsExtended map and written out as a .map file.
    internal static class SkyCitadelMap
    {
        /// <summary>
        /// MapId and IdPrefix are written into the file, so changing either changes the map id or
        /// every object id it saves.
        /// </summary>
        internal const string MapId = "dalvovik.rr.skycitadel.v2";
        internal const string MapName = "Sky Citadel";
        internal const string FileName = "sky_citadel.map";
        private const string MapsExtVersion = "1.4.2";
        private const string IdPrefix = "dalvovik-rr-skycitadel-";

        /// <summary>
        /// Throws before touching the folder if serialization yields null or no bytes;
        /// CreateDirectory does nothing when the folder already exists.
        /// </summary>
        internal static void Write(string folder)
        {
            byte[] bytes = SerializeJson(MapBuildCamera.Run(Build));
            if (bytes == null || bytes.Length == 0) throw new System.InvalidOperationException("Map serialized to nothing.");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, FileName);
            // When the file already holds identical bytes, Write returns early, leaving the file
            // untouched and logging nothing.
            if (File.Exists(path) && SameBytes(File.ReadAllBytes(path), bytes)) return;
            File.WriteAllBytes(path, bytes);
            Plugin.Log?.LogInfo("Wrote map '" + MapName + "' to " + path);
        }

        /// <summary>
        /// Takes the first public static generic SerializeValue that returns byte[] and has three
        /// parameters, the second an enum and the third not by-reference, so overloads with a ref
        /// or out third parameter are passed over; none found throws MissingMethodException.
        /// </summary>
        private static byte[] SerializeJson(CustomMap map)
        {
            MethodInfo serialize = null;
            var methods = typeof(SerializationUtility).GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach (MethodInfo m in methods)
            {
                if (m.Name != nameof(SerializationUtility.SerializeValue) || !m.IsGenericMethodDefinition || m.ReturnType != typeof(byte[])) continue;
                ParameterInfo[] pars = m.GetParameters();
                if (pars.Length == 3 && pars[1].ParameterType.IsEnum && !pars[2].ParameterType.IsByRef) { serialize = m; break; }
            }
            if (serialize == null) throw new System.MissingMethodException("Sirenix.Serialization.SerializationUtility", "SerializeValue<T>(T, DataFormat, SerializationContext)");
            // The enum type is read from the chosen method's own second parameter and its JSON
            // member is parsed by name; null is passed as the third argument.
            object json = System.Enum.Parse(serialize.GetParameters()[1].ParameterType, "JSON");
            return (byte[])serialize.MakeGenericMethod(typeof(CustomMap)).Invoke(null, new object[] { map, json, null });
        }

        /// <summary>
        /// Compares byte by byte; a null array or a length difference counts as different, and two
        /// empty arrays count as equal.
        /// </summary>
        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Call order fixes ids: the first ground gets IdPrefix + 000, and the 40 grounds and 5
        /// boxes added before the spawns give spawn 0 the id IdPrefix + 045.
        /// </summary>
        private static CustomMap Build()
        {
            var objs = new List<MapObjectData>();

            // --- ground & wall loop ---
            Ground(objs, 0f, -12f, 26f, 4f);                // center floor
            Ground(objs, 0f, -16.5f, 9f, 9f, 45f);          // diamond under the floor
            // The two side blocks take opposite rotations, 45 at x = -6 and -45 at x = 6, so they
            // mirror across x = 0; every other pair below follows the same rule.
            Ground(objs, -6f, -15f, 5f, 5f, 45f);           // chamfered side blocks -> kite
            Ground(objs, 6f, -15f, 5f, 5f, -45f);
            Ground(objs, -8f, 2f, 4f, 12f, 0f);             // left wall
            Ground(objs, 8f, 2f, 4f, 12f, 0f);              // right wall
            Ground(objs, 0f, 4.25f, 12f, 1.5f);             // crown bar across the top
            Ground(objs, -5.4f, 2.8f, 2f, 2f, 45f);         // chamfered corners under the crown
            Ground(objs, 5.4f, 2.8f, 2f, 2f, -45f);

            // --- center-well platforms ---
            Ground(objs, 0f, -9.4f, 3.5f, 1.2f);
            Ground(objs, 0f, -3.3f, 4f, 0.6f);
            Ground(objs, -11.6f, -4.3f, 3.2f, 0.6f);
            Ground(objs, 11.6f, -4.3f, 3.2f, 0.6f);
            Ground(objs, 0f, 13.5f, 8f, 1f);                // top platform

            // --- courses off each side — left and right mirror each other exactly ---
            Ground(objs, -36f, -12f, 16f, 4f);              // long starting pad
            Ground(objs, 36f, -12f, 16f, 4f);
            Ground(objs, -36f, -16.5f, 8f, 8f, 45f);        // diamonds under the outer pads
            Ground(objs, 36f, -16.5f, 8f, 8f, -45f);
            Ground(objs, -31f, -14.5f, 4f, 4f, 45f);        // chamfered corners -> kites
            Ground(objs, 31f, -14.5f, 4f, 4f, -45f);
            Ground(objs, -23.25f, -10.3f, 9.5f, 0.6f);      // low stepping stones across
            Ground(objs, 23.25f, -10.3f, 9.5f, 0.6f);
            Ground(objs, -14.25f, -10.3f, 2.5f, 0.6f);      // hand-overs close to the center
            Ground(objs, 14.25f, -10.3f, 2.5f, 0.6f);
            Ground(objs, -31f, -4.3f, 3f, 0.6f);            // footholds
            Ground(objs, 31f, -4.3f, 3f, 0.6f);
            Ground(objs, -23f, -5f, 9f, 2f);                // broad ledge
            Ground(objs, 23f, -5f, 9f, 2f);
            Ground(objs, -15.85f, -4.25f, 5.3f, 0.5f);      // hand-overs
            Ground(objs, 15.85f, -4.25f, 5.3f, 0.5f);
            Ground(objs, -38f, 1f, 10f, 2f);                // upper ledge
            Ground(objs, 38f, 1f, 10f, 2f);
            Ground(objs, -26f, 7f, 7f, 2f);                 // high tier
            Ground(objs, 26f, 7f, 7f, 2f);
            Ground(objs, -16.25f, 7.75f, 12.5f, 0.5f);      // bridges toward the high tier
            Ground(objs, 16.25f, 7.75f, 12.5f, 0.5f);
            Ground(objs, -33f, 12f, 5f, 1f);                // corner pad
            Ground(objs, 33f, 12f, 5f, 1f);
            Ground(objs, -46.5f, -2f, 1.5f, 10f);           // outer walls
            Ground(objs, 46.5f, -2f, 1.5f, 10f);

            // --- boxes ---
            Box(objs, -3.9f, -9.25f, 1.5f, 1.5f);
            Box(objs, 3.9f, -9.25f, 1.5f, 1.5f);
            Box(objs, -30.5f, -9.25f, 1.5f, 1.5f);
            Box(objs, 30.5f, -9.25f, 1.5f, 1.5f);
            Box(objs, 0f, 14.65f, 1.3f, 1.3f);              // box on the top platform

            // --- spawns: three per side, team = id % 2 ---
            Spawn(objs, 0, -38f, -8.5f);
            Spawn(objs, 1, 38f, -8.5f);
            Spawn(objs, 2, -38f, 3.5f);
            Spawn(objs, 3, 38f, 3.5f);
            Spawn(objs, 4, -25f, 9.5f);
            Spawn(objs, 5, 25f, 9.5f);

            // The settings get a 2700 by 1520 size vector and 1520 as their second argument;
            // ToArray keeps the objects in the order they were added.
            var settings = new CustomMapSettings(new Vector2(2700f, 1520f), 1520);
            return new CustomMap(MapId, MapName, MapsExtVersion, settings, objs.ToArray());
        }

        /// <summary>
        /// D3 pads the count to at least three digits: 7 objects already in the list gives IdPrefix
        /// + 007, and a count of 1000 would give four digits.
        /// </summary>
        private static string NextId(List<MapObjectData> objs)
        {
            return IdPrefix + objs.Count.ToString("D3");
        }

        /// <summary>
        /// Sets position, scale and rotation, then takes the id before adding the object, so NextId
        /// sees the count without it and ids start at 000.
        /// </summary>
        private static void Spatial(List<MapObjectData> objs, SpatialMapObjectData o, float x, float y, float w, float h, float rot)
        {
            o.Position = new PositionProperty(x, y);
            o.Scale = new ScaleProperty(w, h);
            o.Rotation = new RotationProperty(rot);
            o.MapObjectId = NextId(objs);
            objs.Add(o);
        }

        private static void Ground(List<MapObjectData> objs, float x, float y, float w, float h, float rot = 0f)
        {
            Spatial(objs, new GroundData(), x, y, w, h, rot);
        }

        private static void Box(List<MapObjectData> objs, float x, float y, float w, float h, float rot = 0f)
        {
            Spatial(objs, new BoxData(), x, y, w, h, rot);
        }

        /// <summary>
        /// Spawns carry only an id and a position, with no scale or rotation, but still take the
        /// next sequential object id.
        /// </summary>
        private static void Spawn(List<MapObjectData> objs, int id, float x, float y)
        {
            var o = new SpawnData
            {
                Id = new SpawnIDProperty(id, id % 2),
                Position = new PositionProperty(x, y)
            };
            o.MapObjectId = NextId(objs);
            objs.Add(o);
        }
    }
}
