using System;
using System.Collections.Generic;
using System.Net.Http;

namespace BraraNo.Shared
{
    public static class EasyStringExtensions
    {
        /// <summary>
        /// The texts between each start marker and the next end marker after it, without the
        /// markers, in order. A start marker without an end marker after it ends the search.
        /// </summary>
        public static IEnumerable<string> GetSubStrings(this string text, string start, string end)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            var position = 0;
            while (true)
            {
                var startIndex = text.IndexOf(start, position, StringComparison.Ordinal);
                if (startIndex < 0)
                {
                    break;
                }

                var valueIndex = startIndex + start.Length;
                var endIndex = text.IndexOf(end, valueIndex, StringComparison.Ordinal);
                if (endIndex < 0)
                {
                    break;
                }

                result.Add(text.Substring(valueIndex, endIndex - valueIndex));
                position = endIndex + end.Length;
            }

            return result;
        }

        /// <summary>
        /// Downloads the image at the URL and returns its bytes. An error status, a failed
        /// connection or a timeout throws.
        /// </summary>
        public static byte[] DownloadImageFromUrl(this string url)
        {
            using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) })
            {
                return client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            }
        }
    }
}
