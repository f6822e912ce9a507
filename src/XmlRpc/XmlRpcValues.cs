/*
 * Converts between .NET values and XML-RPC message text for method calls, responses and faults.
 * The writers build an XElement tree through WriteValue, which recurses into structs and arrays,
 * and Document turns that tree into a string. The readers parse the text with XDocument and
 * rebuild values through ReadValue, which also recurses. ReadResponse is the one reader that
 * throws: it raises XmlRpcFault when the response holds a fault element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace BraraNo.XmlRpc
{
    /// <summary>
    /// Reads and writes XML-RPC documents. Values read: string (also untyped), i4/int, i8,
    /// double, boolean, array (object[]), struct (Hashtable), nil (null). Values written: string,
    /// int, long, double/float/decimal, bool, IDictionary as struct, other IEnumerables as array;
    /// null goes out as an empty string, anything else as its text.
    /// </summary>
    internal static class XmlRpcValues
    {
        public static string WriteCall(string methodName, object[] args)
        {
            return Document(new XElement("methodCall", new XElement("methodName", methodName), Params(args)));
        }

        public static string WriteResponse(object value)
        {
            return Document(new XElement("methodResponse", Params(new[] { value })));
        }

        public static string WriteFault(int code, string message)
        {
            // A null message becomes an empty string, so faultString is always written as a
            // string; the fault goes out as a struct inside a single value, with no params
            // element.
            var fault = new Hashtable { { "faultCode", code }, { "faultString", message ?? "" } };
            return Document(new XElement("methodResponse", new XElement("fault", WriteValue(fault))));
        }

        public static void ReadCall(string xml, out string methodName, out object[] args)
        {
            var root = XDocument.Parse(xml).Root;
            // A missing methodName element gives an empty name instead of null, and surrounding
            // whitespace is trimmed, so " echo " is read as "echo".
            methodName = ((string)root.Element("methodName") ?? "").Trim();
            args = ReadParams(root);
        }

        /// <summary>
        /// Returns the response value, or throws XmlRpcFault for a fault response.
        /// </summary>
        public static object ReadResponse(string xml)
        {
            var root = XDocument.Parse(xml).Root;
            var fault = root.Element("fault");
            if (fault != null)
            {
                // If the fault value is not a struct, an empty table is used, so the code falls
                // back to 0 and Convert.ToString(null) gives an empty message.
                var f = ReadValue(fault.Element("value")) as Hashtable ?? new Hashtable();
                throw new XmlRpcFault(Convert.ToInt32(f["faultCode"] ?? 0, CultureInfo.InvariantCulture), Convert.ToString(f["faultString"], CultureInfo.InvariantCulture));
            }
            var args = ReadParams(root);
            // Only the first param is returned and any others are ignored; a response with no
            // params gives null.
            return args.Length > 0 ? args[0] : null;
        }

        public static XElement WriteValue(object value)
        {
            XElement typed;
            // The order of the cases matters: string is an IEnumerable of char and a dictionary is
            // also enumerable, so both must be matched before the IEnumerable case or they would
            // be written as arrays.
            switch (value)
            {
                case null:
                    typed = new XElement("string", "");
                    break;
                case string s:
                    typed = new XElement("string", s);
                    break;
                case bool b:
                    typed = new XElement("boolean", b ? "1" : "0");
                    break;
                // Only int, short and byte become i4. Unsigned types such as uint and ulong match
                // no numeric case and fall through to default, so they are written as strings.
                case int or short or byte:
                    typed = new XElement("i4", Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                case long l:
                    typed = new XElement("i8", l.ToString(CultureInfo.InvariantCulture));
                    break;
                case double or float or decimal:
                    // The "R" format round-trips the double. A decimal is converted to double
                    // first, so it can lose digits beyond double precision.
                    typed = new XElement("double", Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                    break;
                case IDictionary dict:
                    // Keys are written as their invariant text. Two keys with the same text give
                    // duplicate members, and on reading the later member overwrites the earlier
                    // one in the Hashtable.
                    typed = new XElement("struct", dict.Keys.Cast<object>().Select(k =>
                        new XElement("member", new XElement("name", Convert.ToString(k, CultureInfo.InvariantCulture)), WriteValue(dict[k]))));
                    break;
                case IEnumerable list:
                    typed = new XElement("array", new XElement("data", list.Cast<object>().Select(WriteValue)));
                    break;
                default:
                    typed = new XElement("string", Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
            return new XElement("value", typed);
        }

        public static object ReadValue(XElement value)
        {
            if (value == null)
                return null;
            // Only the first child element is looked at; any further children are ignored.
            var typed = value.Elements().FirstOrDefault();
            if (typed == null)
                return value.Value;
            // The text is trimmed for numeric and boolean parsing, but the string case returns the
            // untrimmed text so that whitespace inside strings is kept.
            var text = typed.Value.Trim();
            switch (typed.Name.LocalName)
            {
                case "string":
                    return typed.Value;
                case "i4":
                case "int":
                    // Parse throws on bad input; for example "2147483648" overflows an i4 and
                    // raises OverflowException.
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "i8":
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case "double":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "boolean":
                    // Only "1" or "true" in any letter case read as true; "0", "false" and any
                    // other text read as false.
                    return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                case "array":
                    // An array with no data element reads as an empty object array.
                    return (typed.Element("data")?.Elements("value") ?? Enumerable.Empty<XElement>()).Select(ReadValue).ToArray();
                case "struct":
                    var table = new Hashtable();
                    foreach (var member in typed.Elements("member"))
                        table[((string)member.Element("name") ?? "").Trim()] = ReadValue(member.Element("value"));
                    return table;
                case "nil":
                    return null;
                default:
                    // Any other element name, for example dateTime.iso8601 or base64, raises a
                    // fault with code -32602.
                    throw new XmlRpcFault(-32602, "Unsupported value type: " + typed.Name.LocalName);
            }
        }

        private static XElement Params(IEnumerable<object> args)
        {
            return new XElement("params", args.Select(a => new XElement("param", WriteValue(a))));
        }

        private static object[] ReadParams(XElement root)
        {
            return (root.Element("params")?.Elements("param") ?? Enumerable.Empty<XElement>())
                .Select(p => ReadValue(p.Element("value"))).ToArray();
        }

        private static string Document(XElement root)
        {
            // DisableFormatting adds no indentation, so whitespace inside string values is sent
            // exactly as given.
            return "<?xml version=\"1.0\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
