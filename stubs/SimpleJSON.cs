// Stand-in for SimpleJSON: nodes over the runtime's System.Text.Json; the compressed form is the
// JSON text deflated, then base64.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public class JSONNode
    {
        protected JsonNode node;
        JsonObject parent;
        string key;

        // A missing key gives an empty node that joins its parent once a value is set.
        public JSONNode this[string aKey] => new JSONNode { node = (node as JsonObject)?[aKey], parent = node as JsonObject, key = aKey };

        /// <summary>
        /// Here an object or array gives its JSON text as Value, and a missing key gives an empty
        /// string; SimpleJSON gives an empty string for objects and arrays as well.
        /// </summary>
        public string Value => node is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : node?.ToJsonString() ?? "";

        public int AsInt
        {
            get => int.TryParse(Value, out int i) ? i : 0;
            set { node = JsonValue.Create(value); parent[key] = node; }
        }

        public static implicit operator string(JSONNode d) => d?.Value;

        public static JSONNode Parse(string aJSON) => new JSONNode { node = JsonNode.Parse(aJSON) };

        public static JSONNode LoadFromCompressedBase64(string aBase64)
        {
            using var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(aBase64)), CompressionMode.Decompress);
            return Parse(new StreamReader(inflate, Encoding.UTF8).ReadToEnd());
        }

        public string SaveToCompressedBase64()
        {
            var packed = new MemoryStream();
            using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal))
                deflate.Write(Encoding.UTF8.GetBytes(node.ToJsonString()));
            return Convert.ToBase64String(packed.ToArray());
        }
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() => node = new JsonObject();
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => JSONNode.Parse(aJSON);
    }
}
