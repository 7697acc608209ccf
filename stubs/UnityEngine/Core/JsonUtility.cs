// Stand-in for the engine's JsonUtility: reads the public fields of a class (lists included) with System.Text.Json.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }

        /// <summary>Sets the public fields that the JSON object names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            foreach (var item in JsonNode.Parse(json).AsObject())
            {
                var field = objectToOverwrite.GetType().GetField(item.Key, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    field.SetValue(objectToOverwrite, item.Value.Deserialize(field.FieldType, options));
            }
        }
    }
}
