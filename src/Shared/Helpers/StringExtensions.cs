using System.Globalization;
using System.Net;

namespace BraraNo.Shared.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text between the first start marker and the next end marker after it; "" when
        /// either is missing.
        /// </summary>
        public static string Between(this string text, string start, string end)
        {
            var from = text.IndexOf(start);
            if (from < 0)
            {
                return "";
            }
            from += start.Length;
            var to = text.IndexOf(end, from);
            return to < 0 ? "" : text.Substring(from, to - from);
        }

        /// <summary>
        /// Turns the HTML entities the CCU keeps in texts (&amp;amp;, &amp;auml;, &amp;#228; …)
        /// back into their characters.
        /// </summary>
        public static string ReplaceWebSpecialCharsWithCorrect(this string text)
        {
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// Reads a number with comma or dot as the decimal separator; other text throws a
        /// FormatException.
        /// </summary>
        public static double ToDoubleWithCommaDot(this string text)
        {
            return double.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
