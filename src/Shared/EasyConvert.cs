using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraraNo.Shared
{
    /// <summary>
    /// Converts loosely typed values (texts from input fields, script variables, raw JSON values)
    /// into the types the entities need. Null and empty texts give the type's empty value; a text
    /// that cannot be read as the type throws a FormatException.
    /// </summary>
    public static class EasyConvert
    {
        /// <summary>
        /// A raw JSON value becomes its plain value: a JSON string its text without quotes, a
        /// number a decimal, true/false a bool, null null. Objects and arrays stay JSON text.
        /// </summary>
        private static object Plain(object value)
        {
            if (value is System.Json.JsonValue jsonValue)
            {
                value = ParseJson(jsonValue.ToString());
            }

            if (value is JValue jValue)
            {
                return jValue.Value;
            }

            if (value is JToken token)
            {
                return token.ToString(Formatting.None);
            }

            return value;
        }

        private static object ParseJson(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static string Text(object value)
        {
            return ToString(value).Trim();
        }

        public static string ToString(object value)
        {
            value = Plain(value);
            switch (value)
            {
                case null:
                    return "";
                case string text:
                    return text;
                case double number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case float number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case decimal number:
                    return number.ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
            }
        }

        public static int ToInt32(object value)
        {
            value = Plain(value);
            switch (value)
            {
                case null:
                    return 0;
                case int number:
                    return number;
                case bool flag:
                    return flag ? 1 : 0;
                case string _:
                    var text = Text(value);
                    if (text.Length == 0)
                    {
                        return 0;
                    }
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    {
                        return result;
                    }
                    return (int)Math.Truncate(ToDecimal(text));
                default:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        public static int? ToInt32OrNull(object value)
        {
            if (Text(value).Length == 0)
            {
                return null;
            }
            return ToInt32(value);
        }

        /// <summary>
        /// Accepts comma or dot as the decimal separator. With throwOnError false a text that is
        /// not a number gives 0 instead of throwing.
        /// </summary>
        public static decimal ToDecimal(object value, bool throwOnError = true)
        {
            value = Plain(value);
            if (value == null)
            {
                return 0m;
            }
            if (value is bool flag)
            {
                return flag ? 1m : 0m;
            }
            if (!(value is string))
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }

            var text = Text(value).Replace(',', '.');
            if (text.Length == 0)
            {
                return 0m;
            }
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }
            if (throwOnError)
            {
                throw new FormatException($"'{text}' ist keine Zahl");
            }
            return 0m;
        }

        public static decimal? ToDecimalOrNull(object value)
        {
            if (Text(value).Length == 0)
            {
                return null;
            }
            return ToDecimal(value);
        }

        /// <summary>
        /// Null is false. Texts: true/yes/ja/on/1 are true, false/no/nein/off/0 and empty are false,
        /// ignoring case and surrounding spaces.
        /// </summary>
        public static bool ToBool(object value)
        {
            value = Plain(value);
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string _:
                    switch (Text(value).ToUpperInvariant())
                    {
                        case "TRUE":
                        case "YES":
                        case "JA":
                        case "ON":
                        case "1":
                            return true;
                        case "FALSE":
                        case "NO":
                        case "NEIN":
                        case "OFF":
                        case "0":
                        case "":
                            return false;
                        default:
                            throw new FormatException($"'{value}' ist kein Wahrheitswert");
                    }
                default:
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0m;
            }
        }

        public static bool? ToBoolOrNull(object value)
        {
            if (Text(value).Length == 0)
            {
                return null;
            }
            return ToBool(value);
        }

        /// <summary>
        /// Null and empty give DateTime.MinValue. Texts are read as ISO dates first, then in the
        /// German and the current format.
        /// </summary>
        public static DateTime ToDateTime(object value)
        {
            value = Plain(value);
            if (value is DateTime date)
            {
                return date;
            }

            var text = Text(value);
            if (text.Length == 0)
            {
                return DateTime.MinValue;
            }
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var result)
                || DateTime.TryParse(text, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        public static DateTime? ToDateTimeOrNull(object value)
        {
            if (Text(value).Length == 0)
            {
                return null;
            }
            return ToDateTime(value);
        }
    }
}
