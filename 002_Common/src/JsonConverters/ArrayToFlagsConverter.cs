/*
 * Reads by ORing each element's bits into a long and converting it once at the end; writes by
 * testing each declared single-bit member against the value, so composite members are never
 * written.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.JsonConverters
{
    /// <summary>
    /// Reads a JSON array of member names (any case) into one [Flags] value, and writes the value
    /// back as the array of its single-bit members. Names that the enum lacks are skipped.
    /// </summary>
    public class ArrayToFlagsConverter<T> : JsonConverter where T : struct, Enum
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T) || objectType == typeof(T?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // JSON null gives null for a nullable target and the zero value otherwise.
            if (token.Type == JTokenType.Null)
                return objectType == typeof(T?) ? null : (object)default(T);

            // A lone name or number is read as a one-element list.
            var items = token.Type == JTokenType.Array ? token.Children() : new[] { token }.AsEnumerable();
            long flags = 0;
            foreach (var item in items)
            {
                // Numbers are ORed in as they are, so [1, "Sms"] read as MfaType gives 3.
                if (item.Type == JTokenType.Integer)
                    flags |= item.Value<long>();
                else if (Enum.TryParse(item.Value<string>(), true, out T member))
                    flags |= Convert.ToInt64(member);
            }

            return Enum.ToObject(typeof(T), flags);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var flags = Convert.ToInt64(value);
            // bit & (bit - 1) is zero only for powers of two (4 & 3 = 0); Distinct keeps aliases
            // sharing one value from repeating, and a zero value writes an empty array.
            var names = Enum.GetValues(typeof(T)).Cast<T>()
                .Select(member => Convert.ToInt64(member))
                .Where(bit => bit != 0 && (bit & (bit - 1)) == 0 && (flags & bit) == bit)
                .Distinct()
                .Select(bit => Enum.GetName(typeof(T), bit));
            serializer.Serialize(writer, names.ToArray());
        }
    }
}
