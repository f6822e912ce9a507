using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BraraNo.Shared.BL;

namespace HomeMatic.Remoting
{
    /// <summary>
    /// Runs HomeMatic scripts on a CCU: the script text is posted to the script engine at
    /// CcuUrl + "rega.exe" (port 8181 when the address names none). The CCU answers with what the
    /// script wrote, followed by an &lt;xml&gt; part holding every declared variable.
    /// </summary>
    public class ScriptProxy
    {
        private const int RegaPort = 8181;
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Uri _regaUrl;
        private readonly int _timeout;

        /// <summary>
        /// For the short checks: 5 seconds timeout.
        /// </summary>
        public ScriptProxy(CCU ccu) : this(ccu, 5000)
        {
        }

        /// <summary>
        /// Timeout in milliseconds, -1 waits without limit.
        /// </summary>
        public ScriptProxy(CCU ccu, int timeout)
        {
            var url = new UriBuilder(new Uri(new Uri(ccu.CcuUrl), "rega.exe"));
            if (url.Uri.IsDefaultPort && url.Scheme == Uri.UriSchemeHttp)
            {
                url.Port = RegaPort;
            }
            _regaUrl = url.Uri;
            _timeout = timeout;
        }

        /// <summary>
        /// Sends the script and waits for the answer. With readVariables the declared variables are
        /// read from the answer; without, only the written text is kept. Throws when the CCU cannot
        /// be reached or does not answer as its script engine.
        /// </summary>
        public ScriptResponse Invoke(string script, bool readVariables)
        {
            using (var cancel = new CancellationTokenSource(_timeout))
            using (var content = new StringContent(script ?? "", Encoding.Latin1, "text/plain"))
            using (var response = Client.PostAsync(_regaUrl, content, cancel.Token).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                var text = response.Content.ReadAsStringAsync(cancel.Token).GetAwaiter().GetResult();
                return new ScriptResponse(text, readVariables);
            }
        }

        /// <summary>
        /// True when the script engine answers.
        /// </summary>
        public bool IsReachableN()
        {
            return Invoke("WriteLine(\"EASY-ENDE\");", false).ResponseText.Contains("EASY-ENDE");
        }

        /// <summary>
        /// True when the script engine answers and its program list is loaded.
        /// </summary>
        public bool IsCcuReady()
        {
            var response = Invoke("string sReady = \"false\";object oPrograms = dom.GetObject( ID_PROGRAMS );if( oPrograms ){ sReady = \"true\"; }", true);
            return response["sReady"] == "true";
        }
    }

    /// <summary>
    /// Answer of the script engine: ResponseText is what the script wrote; the indexer gives the
    /// value of a declared variable.
    /// </summary>
    public class ScriptResponse
    {
        private const string XmlStart = "<xml><exec>";
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public string ResponseText { get; }

        internal ScriptResponse(string answer, bool readVariables)
        {
            var xml = answer.LastIndexOf(XmlStart, StringComparison.Ordinal);
            if (xml < 0)
            {
                throw new InvalidOperationException("Die Zentrale hat keine Skript-Antwort geliefert.");
            }
            ResponseText = answer.Substring(0, xml);
            if (readVariables)
            {
                foreach (Match variable in Regex.Matches(answer.Substring(xml + "<xml>".Length), @"<(\w+)>(.*?)</\1>", RegexOptions.Singleline))
                {
                    _variables[variable.Groups[1].Value] = variable.Groups[2].Value;
                }
            }
        }

        /// <summary>
        /// A variable the script declared without giving it a value reads as ""; one the answer
        /// does not hold throws a KeyNotFoundException.
        /// </summary>
        public string this[string variableName]
        {
            get
            {
                if (_variables.TryGetValue(variableName, out var value))
                {
                    return value;
                }
                throw new KeyNotFoundException($"Skriptvariable '{variableName}' fehlt in der Antwort.");
            }
        }
    }
}
