using Newtonsoft.Json;
using System;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Reads an interface-typed member as the concrete type T
    /// </summary>
    public class ConcreteTypeConverter<T> : JsonConverter
    {
        /// <summary>
        /// This accepts every type, so if it were added to a serializer's global converter list it
        /// would take over every read.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }

    /// <summary>
    /// Reads and writes a byte[] payload as an array of numbers
    /// </summary>
    public class ByteArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(byte[]);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null. Each number must lie in 0–255, or Convert.ToByte throws
            // OverflowException.
            return serializer.Deserialize<int[]>(reader)?.Select(Convert.ToByte).ToArray();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Written as ints so Json.NET does not produce its default base64 string for byte[].
            serializer.Serialize(writer, ((byte[])value).Select(b => (int)b));
        }
    }
}
