// Stand-in for the SimpleJSON library (JSON.Parse, JSONNode, JSONObject, JSONArray) that the game's
// ShareRanking uses, written over System.Text.Json. Only the members the game calls.
// SimpleJSON.JSONTextMode is declared by the game itself (src/SimpleJSON/Enums_and_structs.cs).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Rebuilds SimpleJSON's node tree from a System.Text.Json document. Missing keys and indexes
    /// give JSONMissing nodes, which count as null under ==.
    /// </summary>
    public static class JSON
    {
        // Empty text gives null; text that is not JSON reads as a bare string, as SimpleJSON's lenient
        // parser does with an unquoted token.
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            try
            {
                using var doc = JsonDocument.Parse(aJSON);
                return JSONNode.From(doc.RootElement);
            }
            catch (JsonException) { return new JSONString(aJSON.Trim()); }
        }
    }

    public abstract class JSONNode
    {
        /// <summary>
        /// Setting a key or index on a node that is not an object or array, including a missing
        /// one, does nothing in this stub. In SimpleJSON, a missing node's setter creates the
        /// object and links it into its parent.
        /// </summary>
        public virtual JSONNode this[string aKey] { get => new JSONMissing(); set { } }
        public virtual JSONNode this[int aIndex] { get => new JSONMissing(); set { } }
        public virtual string Value { get => ""; set { } }
        public virtual int Count => 0;

        public virtual int AsInt =>
            double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;
        public virtual JSONArray AsArray => this as JSONArray;
        public virtual JSONObject AsObject => this as JSONObject;

        internal abstract void Write(StringBuilder sb);
        public override string ToString() { var sb = new StringBuilder(); Write(sb); return sb.ToString(); }

        public static implicit operator JSONNode(string s) => s == null ? new JSONNull() : new JSONString(s);
        public static implicit operator string(JSONNode d) => d == null ? null : d.Value;

        // As SimpleJSON: null, JSONNull and a missing key all count as null; a string node equals a
        // string of the same text; other nodes are equal only to themselves.
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = a is null || a is JSONNull || a is JSONMissing;
            bool bNull = b is null || b is JSONNull || b is JSONMissing;
            if (aNull && bNull) return true;
            return !aNull && a.Equals(b);
        }
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => base.GetHashCode();

        internal static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var v in e.EnumerateArray()) a.Add(From(v));
                    return a;
                case JsonValueKind.String: return new JSONString(e.GetString());
                case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
                case JsonValueKind.True: return new JSONBool(true);
                case JsonValueKind.False: return new JSONBool(false);
                default: return new JSONNull();
            }
        }

        internal static readonly JsonSerializerOptions Escaping = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        internal static void WriteString(StringBuilder sb, string s) => sb.Append(JsonSerializer.Serialize(s, Escaping));
    }

    public class JSONObject : JSONNode
    {
        private readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

        public JSONObject() { }

        public override JSONNode this[string aKey]
        {
            get => dict.TryGetValue(aKey, out var n) ? n : new JSONMissing();
            set => dict[aKey] = value ?? new JSONNull();
        }
        public void Add(string aKey, JSONNode aItem) => this[aKey] = aItem;

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                kv.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get => aIndex >= 0 && aIndex < list.Count ? list[aIndex] : new JSONMissing();
            set { if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value ?? new JSONNull(); else list.Add(value ?? new JSONNull()); }
        }
        public override int Count => list.Count;

        internal void Add(JSONNode aItem) => list.Add(aItem ?? new JSONNull());

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); list[i].Write(sb); }
            sb.Append(']');
        }
    }

    internal class JSONString : JSONNode
    {
        private string data;
        public JSONString(string aData) { data = aData; }
        public override string Value { get => data; set => data = value; }
        public override bool Equals(object obj) =>
            ReferenceEquals(this, obj) || (obj is string s && s == data) || (obj is JSONString j && j.data == data);
        public override int GetHashCode() => data.GetHashCode();
        internal override void Write(StringBuilder sb) => WriteString(sb, data);
    }

    internal class JSONNumber : JSONNode
    {
        private double data;
        public JSONNumber(double aData) { data = aData; }
        public override string Value
        {
            get => data.ToString("R", CultureInfo.InvariantCulture);
            set { if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) data = d; }
        }
        public override int AsInt => (int)data;
        public override bool Equals(object obj) =>
            ReferenceEquals(this, obj) || (obj is JSONNumber n && n.data == data)
            || (obj is double or float or int or long && System.Convert.ToDouble(obj, CultureInfo.InvariantCulture) == data);
        public override int GetHashCode() => data.GetHashCode();
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    internal class JSONBool : JSONNode
    {
        private bool data;
        public JSONBool(bool aData) { data = aData; }
        public override string Value { get => data ? "true" : "false"; set => bool.TryParse(value, out data); }
        public override bool Equals(object obj) => ReferenceEquals(this, obj) || (obj is bool b && b == data);
        public override int GetHashCode() => data.GetHashCode();
        internal override void Write(StringBuilder sb) => sb.Append(Value);
    }

    internal class JSONNull : JSONNode
    {
        public override string Value => "null";
        public override bool Equals(object obj) => obj is null || obj is JSONNull;
        public override int GetHashCode() => 0;
        internal override void Write(StringBuilder sb) => sb.Append("null");
    }

    // What a missing key or index gives (SimpleJSON's JSONLazyCreator): Value "", equal to null.
    internal class JSONMissing : JSONNode
    {
        /// <summary>
        /// The new array or object is not attached to the parent, unlike SimpleJSON's lazy creator,
        /// so anything added to it is lost.
        /// </summary>
        public override JSONArray AsArray => new JSONArray();
        public override JSONObject AsObject => new JSONObject();
        public override bool Equals(object obj) => obj is null || ReferenceEquals(this, obj);
        public override int GetHashCode() => 0;
        internal override void Write(StringBuilder sb) => sb.Append("\"\"");
    }
}
