// Stand-in for the SimpleJSON plug-in: a parsed JSON value read by key or as text. The parsing
// is handed to System.Text.Json.
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonNode node;

        private JSONNode(JsonNode node) { this.node = node; }

        /// <summary>Null for text that is not JSON.</summary>
        public static JSONNode Parse(string aJSON)
        {
            try
            {
                return new JSONNode(JsonNode.Parse(aJSON));
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        public JSONNode this[string aKey] { get { return new JSONNode(node is JsonObject o ? o[aKey] : null); } }

        /// <summary>A string's text, or the JSON text of any other value; empty when absent.</summary>
        public string Value
        {
            get
            {
                if (node == null) return string.Empty;
                return node is JsonValue v && v.TryGetValue(out string s) ? s : node.ToJsonString();
            }
        }

        public override string ToString() { return node == null ? "null" : node.ToJsonString(); }
    }
}
