/*
 * Deep-copies an object by round-tripping it through Json.NET serialization.
 */
using Newtonsoft.Json;

namespace Application.Helpers
{
    public static class ObjectExtensions
    {
        public static T DeepCopy<T>(this T source) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }
}
