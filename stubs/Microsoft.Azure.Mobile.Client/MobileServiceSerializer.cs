// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, not served here): the serializer settings
// of the client: string enums, dates written as UTC and read back as local time, "id" and the system properties
// (createdAt, updatedAt, version, deleted) named as the service names them.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    internal static class MobileServiceSerializer
    {
        internal static readonly string[] SystemProperties = { "createdAt", "updatedAt", "version", "deleted" };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            Converters = { new StringEnumConverter(), new IsoDateConverter() },
            DateParseHandling = DateParseHandling.DateTime,
        });

        internal static JObject ToJObject(object item) => JObject.FromObject(item, Serializer);

        internal static T FromJObject<T>(JObject item) => item.ToObject<T>(Serializer);

        internal static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                try
                {
                    return JToken.ReadFrom(reader);
                }
                catch (JsonReaderException)
                {
                    return null;
                }
            }
        }

        internal static void Populate(JObject item, object instance)
        {
            using (var reader = item.CreateReader())
            {
                Serializer.Populate(reader, instance);
            }
        }

        internal static string GetId(JObject item) => (string)item.GetValue("id", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only renames "id" and the system properties; the real client's contract resolver also
        /// rejects a type with no id member, which this one lets through.
        /// </summary>
        private class Resolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (string.Equals(property.PropertyName, "id", StringComparison.OrdinalIgnoreCase))
                {
                    property.PropertyName = "id";
                }
                foreach (var name in SystemProperties)
                {
                    if (string.Equals(property.PropertyName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        property.PropertyName = name;
                    }
                }
                return property;
            }
        }

        private class IsoDateConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(((DateTime)value).ToUniversalTime());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var date = reader.Value is DateTime d ? d : DateTime.Parse(reader.Value.ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                return date.ToLocalTime();
            }
        }
    }
}
