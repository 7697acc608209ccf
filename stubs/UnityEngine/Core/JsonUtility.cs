// Stand-in for the engine's JsonUtility: reads the public fields of a class (lists included) with System.Text.Json.
using System.Text.Json;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
