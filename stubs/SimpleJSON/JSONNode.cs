// A working replacement of the small JSON reader the scripts use, built on System.Text.Json.
// JSONNode.Parse reads a whole document into a tree of nodes. A node's string value (Value, and the
// implicit conversion to string) is the text of a JSON string, the JSON text of a number, "true" or
// "false" for a bool, and null for JSON null or a missing key/index. Reading a key or index that is not
// there gives a "missing" node (Value null, Count 0, AsArray an empty array) instead of throwing.
// AsArray is the node itself when it is a JSON array. ToString gives the JSON text of objects and arrays
// and the string value of other nodes.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal JSONNode()
        {
        }

        /// <summary>Reads a JSON document; null for an empty or blank text; throws for malformed JSON.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(aJSON, new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip
            }))
            {
                return From(document.RootElement);
            }
        }

        internal static JSONNode From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Array:
                    {
                        JSONArray array = new JSONArray();
                        foreach (JsonElement item in element.EnumerateArray())
                        {
                            array.Items.Add(From(item));
                        }
                        return array;
                    }
                case JsonValueKind.Object:
                    {
                        JSONObjectNode obj = new JSONObjectNode();
                        foreach (JsonProperty property in element.EnumerateObject())
                        {
                            obj.Set(property.Name, From(property.Value));
                        }
                        return obj;
                    }
                case JsonValueKind.String:
                    return new JSONValueNode(element.GetString(), element.GetRawText());
                case JsonValueKind.Null:
                    return new JSONValueNode(null, "null");
                default:
                    return new JSONValueNode(element.GetRawText(), element.GetRawText());
            }
        }

        /// <summary>The member named <paramref name="aKey"/> of an object (a missing node otherwise).</summary>
        public virtual JSONNode this[string aKey]
        {
            get { return new JSONMissingNode(); }
        }

        /// <summary>The item at <paramref name="aIndex"/> of an array or object (a missing node otherwise).</summary>
        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONMissingNode(); }
        }

        /// <summary>Items of an array, members of an object, 0 otherwise.</summary>
        public virtual int Count
        {
            get { return 0; }
        }

        /// <summary>The node's string value (see the file header).</summary>
        public virtual string Value
        {
            get { return string.Empty; }
        }

        /// <summary>The node as an array; null when it is another kind of value.</summary>
        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public static implicit operator string(JSONNode d)
        {
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        internal virtual string ToJson()
        {
            return "null";
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> Items = new List<JSONNode>();

        internal JSONArray()
        {
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= Items.Count)
                {
                    return new JSONMissingNode();
                }
                return Items[aIndex];
            }
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        internal override string ToJson()
        {
            List<string> parts = new List<string>();
            foreach (JSONNode item in Items)
            {
                parts.Add(item.ToJson());
            }
            return "[" + string.Join(",", parts) + "]";
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    /// <summary>A JSON object: members in document order, looked up by name.</summary>
    internal sealed class JSONObjectNode : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();
        private readonly Dictionary<string, JSONNode> byName = new Dictionary<string, JSONNode>(StringComparer.Ordinal);

        internal void Set(string name, JSONNode value)
        {
            if (byName.ContainsKey(name))
            {
                members.RemoveAll(m => m.Key == name);
            }
            members.Add(new KeyValuePair<string, JSONNode>(name, value));
            byName[name] = value;
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode value;
                if (aKey != null && byName.TryGetValue(aKey, out value))
                {
                    return value;
                }
                return new JSONMissingNode();
            }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= members.Count)
                {
                    return new JSONMissingNode();
                }
                return members[aIndex].Value;
            }
        }

        public override int Count
        {
            get { return members.Count; }
        }

        internal override string ToJson()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, JSONNode> member in members)
            {
                parts.Add(JsonSerializer.Serialize(member.Key) + ":" + member.Value.ToJson());
            }
            return "{" + string.Join(",", parts) + "}";
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    /// <summary>A string, number, bool or null.</summary>
    internal sealed class JSONValueNode : JSONNode
    {
        private readonly string value;
        private readonly string json;

        internal JSONValueNode(string value, string json)
        {
            this.value = value;
            this.json = json;
        }

        public override string Value
        {
            get { return value; }
        }

        internal override string ToJson()
        {
            return json;
        }
    }

    /// <summary>What a key or index that is not there reads as.</summary>
    internal sealed class JSONMissingNode : JSONNode
    {
        public override string Value
        {
            get { return null; }
        }

        public override JSONArray AsArray
        {
            get { return new JSONArray(); }
        }
    }
}
