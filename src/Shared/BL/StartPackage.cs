/*
 * Fetches a start package from a server by start code and fills an entity from the returned JSON.
 * GetEasyPackageByStartcode posts the code as a form field, parses the reply, and returns it
 * unless its Status contains "NOT FOUND". Map takes a JSON object such as that reply and walks its
 * top-level keys. It hands each known section to the matching child type's own Map and collects
 * the results in freshly created lists. The string indexer reads and writes properties by name or
 * by the Member of their CustomAttribute, converting incoming values to the property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Json;
using System.Reflection;
using BraraNo.Shared.DL.SQLite;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using System.Net;
using System.IO;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Members marked Ignore are left out of the SQLite mapping, so the child collections exist
    /// only in memory after Map has run.
    /// </summary>
    public class StartPackage : IBusinessEntity
    {
        /// <summary>
        /// Key assigned by the database on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Id columns for the sections; Map never sets them.
        /// </summary>
        public int StartPackageInfoId { get; set; }
        public int StartPackageComponentsId { get; set; }
        public int StartPackageDirectLinksId { get; set; }
        public int StartPackageDialogsId { get; set; }

        [Ignore]
        public List<StartPackageComponent> Components { get; set; }
        [Ignore]
        public List<StartPackageDirectLink> DirectLinks { get; set; }
        [Ignore]
        public List<StartPackageDialog> Dialogs { get; set; }
        [Ignore]
        public StartPackageInfo Info { get; set; }
        [Ignore]
        public List<StartPackageScript> Scripts { get; set; }
        [Ignore]
        public List<StartPackageGewerk> Gewerke { get; set; }
        /// <summary>
        /// A single object rather than a list, because Map keeps only the first entry under
        /// ZENTRALE.
        /// </summary>
        [Ignore]
        public StartPackageCcu CCU { get; set; }
        [Ignore]
        public List<StartPackageVariable> Variables { get; set; }

        /// <summary>
        /// Blocking call that returns the parsed JSON reply for a start code. Every failure
        /// (network error, non-OK status, parse error or a NOT FOUND status) is logged and rethrown
        /// as a new Exception that wraps only the original message, so callers see one exception
        /// type with no inner exception.
        /// </summary>
        [Ignore]
        public static JsonValue GetEasyPackageByStartcode(string startCode)
        {
            try
            {
                // Sent as a single form field with no URL encoding, so the caller must pass a code
                // free of characters such as & or = that would change the form fields.
                String request = "startcode=" + startCode;
                // Encoding.ASCII turns each non-ASCII character into '?', so the byte count equals
                // the character count.
                byte[] postBytes = Encoding.ASCII.GetBytes(request);
                // Combining with a relative name replaces the last path segment of the base unless
                // the base ends in a slash. A base ending in /api puts PackagesAPI.php beside api,
                // while one ending in /api/ puts it inside api.
                String postUrl = new Uri(new Uri(DAL.EssentialSettings.StartPackageServerUrl), "PackagesAPI.php").ToString();

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(postUrl);
                // Milliseconds, applied to GetRequestStream and GetResponse; a timeout surfaces as
                // a WebException handled by the catch below.
                httpRequest.Timeout = 10000;
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // Must be set before the request stream is opened and must match the bytes written
                // next.
                httpRequest.ContentLength = postBytes.Length;
                using (Stream stream = httpRequest.GetRequestStream())
                {
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                using HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                // GetResponse already throws a WebException for error statuses, so this test
                // mainly sends other success codes, such as 204, to the else branch.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream responseStream = httpResponse.GetResponseStream();
                    StreamReader responseStreamReader = null;
                    // Without a charset in Content-Type, StreamReader checks for a byte order mark
                    // and otherwise reads UTF-8.
                    if (httpResponse.CharacterSet == null)
                    {
                        responseStreamReader = new StreamReader(responseStream);
                    }
                    else
                    {
                        responseStreamReader = new StreamReader(responseStream, Encoding.GetEncoding(httpResponse.CharacterSet));
                    }

                    // Reads and parses the whole body; malformed JSON throws and ends in the catch
                    // below.
                    var jsonResponseObject = JsonValue.Load(responseStreamReader);

                    httpResponse.Close();
                    responseStreamReader.Close();

                    // The reply must be an object with a Status key, or the lookup throws. The
                    // match is case-sensitive and anywhere in the string, so "CODE NOT FOUND" is
                    // rejected but "not found" passes through.
                    if (((string)jsonResponseObject["Status"]).Contains("NOT FOUND"))
                    {
                        throw new Exception("Startcode ungültig.");
                    }
                    else
                    {
                        return jsonResponseObject;
                    }
                }
                else
                {
                    throw new Exception("Error with status code " + httpResponse.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                // The thrown message nests the earlier one, so an unknown code yields "Fehler beim
                // Überprüfen des Startcodes: Startcode ungültig.".
                Console.WriteLine(string.Format("Error while gettings the EASY package: {0}", ex.Message));
                throw new Exception(string.Format("Fehler beim Überprüfen des Startcodes: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Looks up a public property whose name, or whose CustomAttribute Member, equals the key
        /// once both are upper-cased. The first match in GetProperties order wins. Unknown keys
        /// throw instead of returning null.
        /// </summary>
        [Ignore]
        public object this[string ObjectAttribute]
        {
            get
            {
                foreach (var property in this.GetType().GetProperties())
                {
                    var ca = property.GetCustomAttribute<CustomAttribute>();

                    if (property.Name.ToUpper() == ObjectAttribute.ToUpper() ||
                        (ca != null && ca.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        return property.GetValue(this, null);
                }

                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }

            // Converts value to the property's declared type through EasyConvert or
            // EasyCrossHelper before assigning. Types not listed fall through to a direct
            // assignment, so value must already fit the property or SetValue throws.
            set
            {
                foreach (var property in this.GetType().GetProperties())
                {
                    try
                    {
                        var ca = property.GetCustomAttribute<CustomAttribute>();

                        if (property.Name.ToUpper() == ObjectAttribute.ToUpper() ||
                            (ca != null && ca.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            if (property.PropertyType == typeof(String))
                                property.SetValue(this, EasyConvert.ToString(value), null);
                            else if (property.PropertyType == typeof(DateTime))
                                property.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (property.PropertyType == typeof(DateTime?))
                            {
                                // Both a null result and DateTime.MinValue store null, so a
                                // minimum date is treated as no date.
                                if (EasyConvert.ToDateTimeOrNull(value) == null || EasyConvert.ToDateTimeOrNull(value) == DateTime.MinValue)
                                    property.SetValue(this, null, null);
                                else
                                    property.SetValue(this, EasyConvert.ToDateTimeOrNull(value), null);
                            }
                            else if (property.PropertyType == typeof(Int32))
                                property.SetValue(this, EasyConvert.ToInt32(value), null);
                            else if (property.PropertyType == typeof(Int32?) || property.PropertyType == typeof(int?))
                                property.SetValue(this, EasyConvert.ToInt32OrNull(value), null);
                            else if (property.PropertyType == typeof(Decimal))
                                property.SetValue(this, EasyConvert.ToDecimal(value, false), null);
                            else if (property.PropertyType == typeof(Decimal?))
                                property.SetValue(this, EasyConvert.ToDecimalOrNull(value), null);
                            else if (property.PropertyType == typeof(Boolean))
                                property.SetValue(this, EasyConvert.ToBool(value), null);
                            else if (property.PropertyType == typeof(Boolean?))
                                property.SetValue(this, EasyConvert.ToBoolOrNull(value), null);
                            else if (property.PropertyType == typeof(Guid))
                                property.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            else if (property.PropertyType == typeof(Guid?))
                                property.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            else if (property.PropertyType == typeof(string[]))
                            {
                                // value must be an IEnumerable of strings; a null value or a
                                // non-string element throws.
                                property.SetValue(this, ((value as System.Collections.IEnumerable).Cast<String>()).ToArray(), null);
                            }
                            else
                                property.SetValue(this, value, null);

                            // Stops after the first matching property, so at most one property is
                            // written per call.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                // Reached only when no property matched the key.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }

        /// <summary>
        /// Replaces every child list and object with a new empty one first, so a second call
        /// discards earlier results. Keys not in the switch are ignored. A section that fails
        /// partway keeps the items added before the failure, and mapping moves on to the next key.
        /// </summary>
        [Ignore]
        public void Map(JsonValue startPackage)
        {
            this.Info = new StartPackageInfo();
            this.Components = new List<StartPackageComponent>();
            this.DirectLinks = new List<StartPackageDirectLink>();
            this.Dialogs = new List<StartPackageDialog>();
            this.Scripts = new List<StartPackageScript>();
            this.Gewerke = new List<StartPackageGewerk>();
            this.CCU = new StartPackageCcu();
            this.Variables = new List<StartPackageVariable>();

            foreach (KeyValuePair<string, JsonValue> jsonNode in startPackage)
            {
                // Keys are trimmed and upper-cased, so " Komponenten " matches KOMPONENTEN, and
                // the umlaut label matches because ToUpper turns ü into Ü.
                switch (jsonNode.Key.Trim().ToUpper())
                {
                    case "PAKETINFO":
                        {
                            try
                            {
                                // Receives the whole key-value pair, not just its value.
                                this.Info.Map(jsonNode);
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package info key '{0}'!", jsonNode.Key));
                            }
                            
                            break;
                        }
                    case "KOMPONENTEN":
                        {
                            try
                            {
                                // Each array element becomes one component. An exception stops the
                                // rest of this section, but components already added stay in the
                                // list.
                                foreach (JsonValue handwerkerComponents in jsonNode.Value)
                                {
                                    var tempComponent = new StartPackageComponent();
                                    tempComponent.Map(handwerkerComponents);
                                    this.Components.Add(tempComponent);
                                    tempComponent = null;
                                }
                                Console.WriteLine(String.Format("Mapped {0} components!", this.Components.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package component key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                    case "DIREKTVERKNÜPFUNGEN":
                        {
                            try
                            {
                                // Same per-element pattern as the components section.
                                foreach (JsonValue handwerkerDirectLink in jsonNode.Value)
                                {
                                    var tempDirectLink = new StartPackageDirectLink();
                                    tempDirectLink.Map(handwerkerDirectLink);
                                    this.DirectLinks.Add(tempDirectLink);
                                    tempDirectLink = null;
                                }
                                Console.WriteLine(String.Format("Mapped {0} direct links!", this.DirectLinks.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package direct link key '{0}'!", jsonNode.Key));
                            }
                            
                            break;
                        }
                    case "DIALOGE":
                        {
                            try
                            {
                                // Same per-element pattern; one failure stops the remaining
                                // dialogs.
                                foreach (JsonValue handwerkerDiaog in jsonNode.Value)
                                {
                                    var tempDialog = new StartPackageDialog();
                                    tempDialog.Map(handwerkerDiaog);
                                    this.Dialogs.Add(tempDialog);
                                    tempDialog = null;
                                }
                                Console.WriteLine(String.Format("Mapped {0} dialogs!", this.Dialogs.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package direct link key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                    case "SKRIPTE":
                        {
                            try
                            {
                                // Same per-element pattern for scripts.
                                foreach (JsonValue handwerkerScript in jsonNode.Value)
                                {
                                    var tempScript = new StartPackageScript();
                                    tempScript.Map(handwerkerScript);
                                    this.Scripts.Add(tempScript);
                                    tempScript = null;
                                }
                                Console.WriteLine(String.Format("Mapped {0} scripts!", this.Scripts.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package script key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                    case "GEWERKE":
                        {
                            try
                            {
                                // Same per-element pattern for the Gewerke list.
                                foreach (JsonValue handwerkerGewerke in jsonNode.Value)
                                {
                                    var tempGewerk = new StartPackageGewerk();
                                    tempGewerk.Map(handwerkerGewerke);
                                    this.Gewerke.Add(tempGewerk);
                                    tempGewerk = null;
                                }
                                Console.WriteLine(String.Format("Mapped {0} Gewerke!", this.Gewerke.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package gewerk key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                    case "ZENTRALE":
                        {
                            try
                            {
                                // Only the first element is used: the inner break leaves the loop
                                // after one entry. An empty array leaves the empty StartPackageCcu
                                // created at the top of Map.
                                foreach (JsonValue handWerkerCcus in jsonNode.Value)
                                {
                                    var tmpCcu = new StartPackageCcu();
                                    tmpCcu.Map(handWerkerCcus);
                                    this.CCU = tmpCcu;
                                    break; // There has to be allways one CCU only!
                                }
                                Console.WriteLine(String.Format("Mapped CCU!"));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package CCU key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                    case "VARIABLEN":
                        {
                            try
                            {
                                // Two levels: the section is a list of objects, and every
                                // key-value pair inside them becomes its own variable. For
                                // example, [{"a":1,"b":2},{"c":3}] yields three variables. Because
                                // each pair has its own try, a bad pair is logged while the rest
                                // still map.
                                foreach (JsonValue handwerkerVariablen in jsonNode.Value)
                                {
                                    foreach (KeyValuePair<string, JsonValue> handwerkerVariablenNode in handwerkerVariablen)
                                    {
                                        try
                                        {
                                            var tempVar = new StartPackageVariable();
                                            tempVar.Map(handwerkerVariablenNode);
                                            this.Variables.Add(tempVar);
                                            tempVar = null;
                                        }
                                        catch (Exception)
                                        {
                                            Console.WriteLine(String.Format("Failed to map start package variable key '{0}'!", handwerkerVariablenNode.Key));
                                        }
                                    }
                                }
                                Console.WriteLine(String.Format("Mapped {0} variables!", this.Variables.Count));
                            }
                            catch
                            {
                                Console.WriteLine(String.Format("Failed to map start package variables key '{0}'!", jsonNode.Key));
                            }

                            break;
                        }
                }
            }
        }
    }
}
