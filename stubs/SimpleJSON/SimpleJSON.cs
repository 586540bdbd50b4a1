// Stand-in for the SimpleJSON library: JSON nodes, parsing (System.Text.Json) and printing, with the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>Entry point: parses JSON text into nodes.</summary>
    public static class JSON
    {
        /// <summary>
        /// Parses strict JSON text (no comments, no trailing commas). Invalid or null text gives null:
        /// Config then fails on <c>data.Dict</c> inside its try/catch, MissionTimer on the foreach inside its own.
        /// </summary>
        public static JSONNode Parse(string s)
        {
            if (s == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(s))
                    return FromElement(doc.RootElement);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                // InvalidOperationException: a string escape that is not valid UTF-16 (a lone surrogate).
                return null;
            }
        }

        static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    // A repeated key keeps its first position and its last value.
                    foreach (var p in e.EnumerateObject()) obj.Dict[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (var item in e.EnumerateArray()) arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Number: return JSONData.Number(e.GetRawText());
                case JsonValueKind.True: return new JSONData(true);
                case JsonValueKind.False: return new JSONData(false);
                default: return JSONData.Null();
            }
        }
    }

    /// <summary>
    /// Base of every node. Reading a key that is not there (or reading a key of an array or a scalar)
    /// gives a shared "missing" node: Value "", AsInt 0, AsObject null, indexable again, prints as null.
    /// There is deliberately no implicit conversion from a node to string.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return JSONMissing.Instance; }
            set { throw new InvalidOperationException("cannot set key '" + key + "' on a " + GetType().Name); }
        }

        /// <summary>The text of a scalar; "" for objects, arrays, null and missing nodes.</summary>
        public virtual string Value { get { return ""; } }

        public int AsInt
        {
            get { int r; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : 0; }
        }

        public float AsFloat
        {
            get { float r; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : 0f; }
        }

        public JSONClass AsObject { get { return this as JSONClass; } }

        public virtual void Add(JSONNode item)
        {
            throw new InvalidOperationException("cannot add an item to a " + GetType().Name);
        }

        public virtual void Add(string key, JSONNode item)
        {
            throw new InvalidOperationException("cannot add key '" + key + "' to a " + GetType().Name);
        }

        /// <summary>The node as compact JSON text.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal abstract void Write(StringBuilder sb);

        /// <summary>A string assigned where a node is expected becomes a string scalar (null becomes JSON null).</summary>
        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        internal static JSONNode OrNull(JSONNode n)
        {
            return n ?? JSONData.Null();
        }
    }

    /// <summary>A JSON object. Printed in the order of Dict, which is insertion order as long as nothing is removed.</summary>
    public class JSONClass : JSONNode
    {
        public Dictionary<string, JSONNode> Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode n;
                return key != null && Dict.TryGetValue(key, out n) && n != null ? n : JSONMissing.Instance;
            }
            set { Dict[key] = OrNull(value); }
        }

        /// <summary>Sets the key (an existing key is replaced in place).</summary>
        public override void Add(string key, JSONNode item)
        {
            Dict[key] = OrNull(item);
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                JSONData.WriteString(sb, kv.Key);
                sb.Append(':');
                OrNull(kv.Value).Write(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A JSON array; foreach yields its child nodes.</summary>
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override void Add(JSONNode item)
        {
            items.Add(OrNull(item));
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].Write(sb);
            }
            sb.Append(']');
        }
    }

    /// <summary>A scalar: a string, a number (kept as its JSON text), a bool, or JSON null.</summary>
    public class JSONData : JSONNode
    {
        enum Kind { String, Number, Bool, Null }

        readonly string text;
        readonly Kind kind;

        JSONData(string text, Kind kind)
        {
            this.text = text;
            this.kind = kind;
        }

        public JSONData(string s) : this(s, s == null ? Kind.Null : Kind.String) { }

        public JSONData(bool b) : this(b ? "true" : "false", Kind.Bool) { }

        internal static JSONData Number(string raw) { return new JSONData(raw, Kind.Number); }

        internal static JSONData Null() { return new JSONData(null, Kind.Null); }

        public override string Value { get { return text ?? ""; } }

        internal override void Write(StringBuilder sb)
        {
            if (kind == Kind.String) WriteString(sb, text);
            else sb.Append(kind == Kind.Null ? "null" : text);
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    /// <summary>What a lookup of an absent key gives: reads as empty, refuses writes, prints as null.</summary>
    sealed class JSONMissing : JSONNode
    {
        internal static readonly JSONMissing Instance = new JSONMissing();

        JSONMissing() { }

        internal override void Write(StringBuilder sb)
        {
            sb.Append("null");
        }
    }
}
