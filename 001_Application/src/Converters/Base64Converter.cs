/*
 * Newtonsoft.Json converter that reads a JSON string into a byte array and writes a byte array
 * back out as one Base64 string.
 */
using System;
using Newtonsoft.Json;

namespace Application.Converters
{
    /// <summary>
    /// JsonConverter from string to <see cref="byte[]"/>
    /// </summary>
    internal class Base64Converter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try 
            {
                var decodedValue = reader.Value as string;
                // A null value or the literal "default" gives null; any other string is first
                // passed through ConversionHelper.FixBase64StringIfBroken and then decoded.
                return decodedValue != null && !string.Equals(decodedValue, "default")
                    ? Convert.FromBase64String(Helpers.ConversionHelper.FixBase64StringIfBroken(decodedValue))
                    : null;
            }
            catch (Exception)
            {
                // Any failure, including a string that is still not valid Base64 after repair,
                // yields null and does not abort deserialization.
                return null;
            }
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Inverse of ReadJson: the value is cast to a byte array and written as a single
            // Base64 string.
            writer.WriteValue(Convert.ToBase64String((byte[]) value));
        }
    }
}
