// Stand-in for the System.Json package (Mono/Xamarin's JSON DOM, not served here): JsonValue,
// JsonObject, JsonArray and JsonPrimitive as the app reads them. Parsing is done with
// System.Text.Json; ToString() gives JSON text (a string value keeps its quotes).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using STJ = System.Text.Json;

namespace System.Json
{
    /// <summary>
    /// The real JsonType is public and is read through a public JsonValue.JsonType property. Here
    /// both are internal, so code outside this assembly cannot test a value's kind.
    /// </summary>
    internal enum JsonType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
    }

    /// <summary>
    /// A JSON value. JSON null is a null reference. Enumerating a plain JsonValue (non-generic
    /// IEnumerable) gives KeyValuePair&lt;string, JsonValue&gt; for an object and JsonValue for an
    /// array; a primitive cannot be enumerated.
    /// </summary>
    public abstract class JsonValue : IEnumerable
    {
        internal abstract JsonType JsonType { get; }

        /// <summary>
        /// This indexer is read-only here, while the real one also has a setter. The real JsonValue
        /// also has Count, ContainsKey and Save, which this stub lacks.
        /// </summary>
        public virtual JsonValue this[string key] => throw new InvalidOperationException();

        IEnumerator IEnumerable.GetEnumerator() => GetItems();

        internal virtual IEnumerator GetItems() => throw new InvalidOperationException();

        public static JsonValue Load(TextReader textReader) => Parse(textReader.ReadToEnd());

        public static JsonValue Parse(string jsonString)
        {
            using var document = STJ.JsonDocument.Parse(jsonString);
            return From(document.RootElement);
        }

        static JsonValue From(STJ.JsonElement element)
        {
            switch (element.ValueKind)
            {
                case STJ.JsonValueKind.Object:
                    return new JsonObject(element.EnumerateObject().Select(p => new KeyValuePair<string, JsonValue>(p.Name, From(p.Value))));
                case STJ.JsonValueKind.Array:
                    return new JsonArray(element.EnumerateArray().Select(From));
                case STJ.JsonValueKind.String:
                    return new JsonPrimitive(JsonType.String, element.GetString());
                case STJ.JsonValueKind.Number:
                    return new JsonPrimitive(JsonType.Number, element.GetRawText());
                case STJ.JsonValueKind.True:
                    return new JsonPrimitive(JsonType.Boolean, "true");
                case STJ.JsonValueKind.False:
                    return new JsonPrimitive(JsonType.Boolean, "false");
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            Write(text);
            return text.ToString();
        }

        internal abstract void Write(StringBuilder text);

        internal static void Write(StringBuilder text, JsonValue value)
        {
            if (value == null)
                text.Append("null");
            else
                value.Write(text);
        }

        static JsonPrimitive Primitive(JsonValue value) =>
            value as JsonPrimitive ?? throw new InvalidCastException($"Cannot convert a JSON {value.JsonType} to a primitive value.");

        /// <summary>
        /// This is the only conversion here. The real JsonValue also has explicit conversions to
        /// bool, int, long, double and other primitives, and implicit ones from them, so such casts
        /// do not compile against this stub.
        /// </summary>
        public static explicit operator string(JsonValue value)
        {
            if (value == null)
                return null;
            var primitive = Primitive(value);
            if (primitive.JsonType != JsonType.String)
                throw new InvalidCastException($"A JSON {primitive.JsonType} is not a string.");
            return primitive.Text;
        }
    }

    public class JsonPrimitive : JsonValue
    {
        readonly JsonType type;

        internal JsonPrimitive(JsonType type, string text)
        {
            this.type = type;
            Text = text;
        }

        /// <summary>The string itself, or the number/boolean as written in the JSON text.</summary>
        internal string Text { get; }

        internal override JsonType JsonType => type;

        internal override void Write(StringBuilder text)
        {
            if (type != JsonType.String)
            {
                text.Append(Text);
                return;
            }
            text.Append('"');
            foreach (char c in Text)
            {
                switch (c)
                {
                    case '"': text.Append("\\\""); break;
                    case '\\': text.Append("\\\\"); break;
                    case '\n': text.Append("\\n"); break;
                    case '\r': text.Append("\\r"); break;
                    case '\t': text.Append("\\t"); break;
                    case '\b': text.Append("\\b"); break;
                    case '\f': text.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            text.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            text.Append(c);
                        break;
                }
            }
            text.Append('"');
        }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        // Members keep the order of the JSON text; a repeated key keeps its first place and last value.
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>();

        /// <summary>
        /// This constructor is internal, as is JsonArray's, while the real types have public
        /// constructors, so objects and arrays here come only from Parse or Load.
        /// </summary>
        internal JsonObject(IEnumerable<KeyValuePair<string, JsonValue>> members)
        {
            foreach (var member in members)
            {
                if (!values.ContainsKey(member.Key))
                    keys.Add(member.Key);
                values[member.Key] = member.Value;
            }
        }

        internal override JsonType JsonType => JsonType.Object;

        public override JsonValue this[string key] => values[key];

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() =>
            keys.Select(k => new KeyValuePair<string, JsonValue>(k, values[k])).GetEnumerator();

        internal override IEnumerator GetItems() => GetEnumerator();

        internal override void Write(StringBuilder text)
        {
            text.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                new JsonPrimitive(JsonType.String, keys[i]).Write(text);
                text.Append(": ");
                Write(text, values[keys[i]]);
            }
            text.Append('}');
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        readonly List<JsonValue> items;

        internal JsonArray(IEnumerable<JsonValue> items) { this.items = items.ToList(); }

        internal override JsonType JsonType => JsonType.Array;

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        internal override IEnumerator GetItems() => GetEnumerator();

        internal override void Write(StringBuilder text)
        {
            text.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                Write(text, items[i]);
            }
            text.Append(']');
        }
    }
}
