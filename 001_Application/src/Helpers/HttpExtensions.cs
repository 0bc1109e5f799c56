/*
 * Turns any object into HTTP request content. JSON bodies are built with Json.NET and default to
 * UTF-8 and application/json. Form-urlencoded bodies are built from the object's properties.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Application.Helpers
{
public static class HttpExtensions
{
    public static StringContent ToJsonContent<T>(this T payload)
        => ToHttpContent(payload, Encoding.UTF8, "application/json");

    public static StringContent ToHttpContent<T>(this T payload, Encoding encoding, string mediaType)
            => new StringContent(JsonConvert.SerializeObject(payload), encoding, mediaType);

    public static StringContent ToJsonContent<T>(this T payload, Encoding encoding)
        => ToHttpContent(payload, encoding, "application/json");

    public static FormUrlEncodedContent ToFormUrlEncodedContent<T>(this T content)
    {
        var keyValues = new Dictionary<string, string>();

        // TypeDescriptor supplies the runtime properties. Each property name becomes a form key
        // and each value goes through ToString, so a property holding null throws here.
        var properties = System.ComponentModel.TypeDescriptor.GetProperties(content);

        foreach (System.ComponentModel.PropertyDescriptor prop in properties)
        {
            var name = prop.Name;
            var value = prop.GetValue(content).ToString(); ;

            keyValues.Add(name, value);
        }

        return new FormUrlEncodedContent(keyValues);
    }
}
}
