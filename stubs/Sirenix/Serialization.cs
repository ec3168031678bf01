// Stand-in for Sirenix's (Odin) serializer: SerializeValue<T> in DataFormat.JSON returns the
// value's JSON with type names, as UTF-8 bytes, written by Newtonsoft.Json. Like Odin, it writes a
// value's data (public fields and settable properties), not computed properties; the same value
// gives the same bytes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Sirenix.Serialization {
    public enum DataFormat { Binary = 0, JSON = 1, Nodes = 2 }

    public class SerializationContext { }

    public static class SerializationUtility {
        private sealed class DataOnly : DefaultContractResolver {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                base.CreateProperties(type, memberSerialization)
                    .Where(p => !(p.DeclaringType.GetProperty(p.UnderlyingName) is PropertyInfo pi) || pi.GetSetMethod() != null)
                    .ToList();
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.Objects,
            Formatting = Formatting.Indented,
            ContractResolver = new DataOnly(),
        };

        public static byte[] SerializeValue<T>(T value, DataFormat format, SerializationContext context = null) {
            if (format != DataFormat.JSON) throw new NotSupportedException("Only DataFormat.JSON is stood in for.");
            string json = JsonConvert.SerializeObject(value, typeof(T), Settings);
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
