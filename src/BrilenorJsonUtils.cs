/*
 * Deserializes JSON text into the asked type with Newtonsoft.Json and adds no settings of its own.
 */
using Newtonsoft.Json;

namespace Brilenor.Bridge
{
    public static class BrilenorJsonUtils
    {
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
