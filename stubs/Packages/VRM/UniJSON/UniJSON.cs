// Stand-in for UniJSON (part of the VRM package): parsing into a node tree, object items and
// strings, as the string table reads its language files; the parsing is done by System.Text.Json.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace UniJSON
{
    public partial struct JsonValue { }

    public partial struct ListTreeNode<T>
    {
        internal JsonNode Node;
        internal ListTreeNode(JsonNode node) { Node = node; }

        /// <summary>The member of an object node; a missing key throws.</summary>
        public ListTreeNode<T> this[string key]
        {
            get
            {
                var obj = Node as JsonObject;
                if (obj == null || !obj.TryGetPropertyValue(key, out var value)) throw new KeyNotFoundException(key);
                return new ListTreeNode<T>(value);
            }
        }
    }

    public static partial class JsonParser
    {
        public static ListTreeNode<JsonValue> Parse(string json)
        {
            return new ListTreeNode<JsonValue>(JsonNode.Parse(json));
        }
    }

    public static partial class IValueNodeObjectExtensions
    {
        /// <summary>The members of an object node in file order, each name as a string node.</summary>
        public static IEnumerable<KeyValuePair<ListTreeNode<T>, ListTreeNode<T>>> ObjectItems<T>(this ListTreeNode<T> self)
        {
            var obj = self.Node as JsonObject;
            if (obj == null) throw new System.FormatException("not an object");
            foreach (var pair in obj)
                yield return new KeyValuePair<ListTreeNode<T>, ListTreeNode<T>>(new ListTreeNode<T>(System.Text.Json.Nodes.JsonValue.Create(pair.Key)), new ListTreeNode<T>(pair.Value));
        }
    }

    public static partial class ListTreeNodeExtensions
    {
        /// <summary>The string of a string node; null for a JSON null.</summary>
        public static string GetString<T>(this ListTreeNode<T> self)
        {
            return self.Node == null ? null : self.Node.GetValue<string>();
        }
    }
}
