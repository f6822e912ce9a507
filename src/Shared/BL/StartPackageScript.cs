/*
 * Holds one script of a start package and produces its runnable text. Map fills ID, text and name
 * from a JSON object through the string indexer, which matches properties by name or Custom
 * attribute and converts values. GetReplacedScriptString then takes the stored text and
 * substitutes each <<%...%>> placeholder with a value read from shared state: the selected device,
 * a package component's configured device, the push settings, or IDs looked up on the selected CCU
 * through Program. Placeholders that cannot be resolved stay in the text. Literal escape sequences
 * are then stripped and trailing line breaks are trimmed.
 */
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DAL;
using BraraNo.Shared.DL.SQLite;
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;

namespace BraraNo.Shared.BL
{
    public class StartPackageScript : IBusinessEntity
    {
        /// <summary>
        /// "Skript-ID" in the JSON fills this key, and "ID" matches too.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Custom("Skript-ID")]
        public int ID { get; set; }
        /// <summary>
        /// Source text holding the placeholders. "Skript-Text" maps here, and
        /// GetReplacedScriptString reads it.
        /// </summary>
        [Custom("Skript-Text")]
        public string Text { get; set; }
        [Custom("Name")]
        public string Name { get; set; }
        [Ignore]
        public object this[string ObjectAttribute]
        {
            // Returns the first property whose name or Custom member equals the key after
            // upper-casing both. For example, "skript-text" returns Text.
            get
            {
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                    {
                        return propertyInfo.GetValue(this, null);
                    }
                }
                // No match throws, so a caller never gets null for an unknown key.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
            set
            {
                // Matches like the getter, converts the value to the property's type, sets it, and
                // returns at the first match.
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    try
                    {
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // Text and Name go through EasyConvert.ToString and ID through
                            // ToInt32. Types not listed are assigned directly.
                            if (propertyInfo.PropertyType == typeof(string)) propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime)) propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
                                DateTime? dt = EasyConvert.ToDateTimeOrNull(value);
                                // A nullable date equal to DateTime.MinValue is stored as null.
                                if (dt is null || dt == DateTime.MinValue)
                                {
                                    propertyInfo.SetValue(this, null, null);
                                }
                                else
                                {
                                    propertyInfo.SetValue(this, EasyConvert.ToDateTimeOrNull(value), null);
                                }
                            }
                            else if (propertyInfo.PropertyType == typeof(int)) propertyInfo.SetValue(this, EasyConvert.ToInt32(value), null);
                            else if (propertyInfo.PropertyType == typeof(int?)) propertyInfo.SetValue(this, EasyConvert.ToInt32OrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(decimal)) propertyInfo.SetValue(this, EasyConvert.ToDecimal(value), null);
                            else if (propertyInfo.PropertyType == typeof(decimal?)) propertyInfo.SetValue(this, EasyConvert.ToDecimalOrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(bool)) propertyInfo.SetValue(this, EasyConvert.ToBool(value), null);
                            else if (propertyInfo.PropertyType == typeof(bool?)) propertyInfo.SetValue(this, EasyConvert.ToBoolOrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(Guid)) propertyInfo.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            else if (propertyInfo.PropertyType == typeof(Guid?)) propertyInfo.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            else if (propertyInfo.PropertyType == typeof(string[])) propertyInfo.SetValue(this, (value as System.Collections.IEnumerable).Cast<string>().ToArray(), null);
                            else propertyInfo.SetValue(this, value, null);

                            // Stops after the first matched property.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A conversion or assignment failure propagates to the caller. Map catches
                        // it and logs it.
                        throw ex;
                    }
                }
                // Reached when the key names no property.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }
        [Ignore]
        public void Map(JsonValue startPackageScripts)
        {
            // Expects a JSON object. Each pair is tried on its own, so a bad key does not end the
            // loop.
            foreach (KeyValuePair<string, JsonValue> startPackageScript in startPackageScripts)
            {
                try
                {
                    this[EasyConvert.ToString(startPackageScript.Key)] = startPackageScript.Value;
                }
                catch (Exception)
                {
                    // The failed key is logged and skipped.
                    System.Console.WriteLine(string.Format("Failed to map start package script key '{0}'!", startPackageScript.Key));
                }
            }
        }

        /// <summary>
        /// Builds the script from Text by replacing placeholders one at a time. Each placeholder is
        /// tried in its own try block: a failure or an unresolved value leaves that placeholder in
        /// place and moves on to the next. The branches are tested in the order shown, and the
        /// first one whose marker the placeholder contains wins.
        /// </summary>
        public string GetReplacedScriptString()
        {
            string scriptString = Text;
            // The inner texts between "<<%" and "%>>" are collected. The full marker is rebuilt
            // from each of them below.
            List<string> variables = scriptString.GetSubStrings("<<%", "%>>").ToList();
            if (variables is not null && variables.Count > 0)
            {
                foreach (string replaceItem in variables)
                {
                    try
                    {
                        // string.Replace replaces every occurrence. If a placeholder appears
                        // twice, the first pass already substitutes both, and the second pass
                        // finds nothing to replace.
                        string keyword = $"<<%{replaceItem}%>>";
                        // "CURRENTDEVICE.X" reads property X of the selected device through its
                        // indexer. With no selected device, the placeholder stays.
                        if (replaceItem.Contains("CURRENTDEVICE."))
                        {
                            string propertyName = replaceItem.Replace("CURRENTDEVICE.", "");
                            if (CustomClass.GetInstance().SelectedDevice != null)
                                scriptString = scriptString.Replace(keyword, EasyConvert.ToString(CustomClass.GetInstance().SelectedDevice[propertyName]));
                        }
                        else if (replaceItem.Contains(".DEVICE."))
                        {
                            // Splitting on dots gives "componentId.DEVICE.rest". For example,
                            // "12.DEVICE.NAME" gives three parts, and "12.DEVICE.3.SENSORDP.STATE"
                            // gives five.
                            string[] splittedName = replaceItem.Split('.');
                            if (splittedName is not null && splittedName.Length > 0)
                            {
                                int componentId = EasyConvert.ToInt32(splittedName[0]);
                                // The component is looked up by the numeric first segment in the
                                // customer's package.
                                StartPackageComponent component = CustomClass.GetInstance().CustomersPackage.Components.FirstOrDefault(x => x.ID == componentId);
                                if (component is not null && component.ConfiguratedDevice is not null)
                                {
                                    // The three-part form reads one property of the component's
                                    // configured device. For example, "12.DEVICE.NAME" becomes
                                    // that device's NAME value.
                                    if (splittedName.Length == 3)
                                    {
                                        string propertyName = splittedName[2];
                                        if (!string.IsNullOrEmpty(propertyName))
                                        {
                                            scriptString = scriptString.Replace(keyword, EasyConvert.ToString(component.ConfiguratedDevice[propertyName]));
                                        }
                                        else
                                        {
                                            System.Console.WriteLine("Component device property is null or empty!");
                                        }
                                    }
                                    else if (splittedName.Length > 3)
                                    {
                                        // Forms with more than three parts address a channel: the
                                        // third segment is the channel number, and the device NAME
                                        // is the start of the channel name.
                                        try
                                        {
                                            string objectName = EasyConvert.ToString(component.ConfiguratedDevice["NAME"]);
                                            // Without a device name no channel name can be built,
                                            // so the placeholder is left and the loop moves to the
                                            // next one.
                                            if (string.IsNullOrWhiteSpace(objectName)) continue;
                                            int channelId = EasyConvert.ToInt32(splittedName[2]);
                                            // The component can supply a channel suffix under
                                            // "SuffixChn<n>". For example, for channel 3 with no
                                            // suffix and device name "Lamp", the channel name
                                            // becomes "Lamp.3". With suffix "A", it becomes
                                            // "Lamp.A".
                                            string specialChannelSuffix = EasyConvert.ToString(component["SuffixChn" + channelId]);
                                            string channelName = objectName + "." + (!string.IsNullOrEmpty(specialChannelSuffix) ? specialChannelSuffix : channelId.ToString());
                                            if (replaceItem.Contains("SENSORDP"))
                                            {
                                                // The fifth segment names the datapoint. For
                                                // example, in "12.DEVICE.3.SENSORDP.STATE" it is
                                                // STATE.
                                                string channelDatapointName = splittedName[4];
                                                // .Result blocks until the lookup on the selected
                                                // CCU finishes. A result of 0 is treated as not
                                                // found and leaves the placeholder unreplaced.
                                                int channelIdByName = Program.GetChannelIdByNameAsync(CustomClass.GetInstance().SelectedCcu, channelName).Result;
                                                if (channelIdByName == 0) continue;
                                                // The datapoint ID is looked up within the found
                                                // channel. Again, 0 leaves the placeholder
                                                // unchanged.
                                                int dpIdByName = Program.GetChannelDPFromTypeAsync(CustomClass.GetInstance().SelectedCcu, channelIdByName, channelDatapointName).Result;
                                                if (dpIdByName == 0) continue;
                                                scriptString = scriptString.Replace(keyword, dpIdByName.ToString());
                                            }
                                            else if (replaceItem.Contains("CHANNELID"))
                                            {
                                                // The channel ID is substituted as returned,
                                                // including 0.
                                                int channelIdByName = Program.GetChannelIdByNameAsync(CustomClass.GetInstance().SelectedCcu, channelName).Result;
                                                scriptString = scriptString.Replace(keyword, channelIdByName.ToString());
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure anywhere in the channel form is logged
                                            // with the placeholder, and the text keeps the marker.
                                            System.Console.WriteLine("Placeholder " + keyword + " not replaced: " + ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    System.Console.WriteLine("Component not found or there is no configurated device found!");
                                }
                            }
                            else
                            {
                                System.Console.WriteLine("No dot splitted values found!");
                            }
                        }
                        else if (replaceItem.Contains("PUSHAPIKEY"))
                        {
                            // The placeholder becomes the device's unique tag only when push data
                            // is available. Otherwise the marker stays in the script.
                            if (EssentialSettings.PushDataAvailable)
                            {
                                scriptString = scriptString.Replace(keyword, EssentialSettings.DeviceUniqueTag);
                            }
                        }
                        else if (replaceItem.Contains("SYSVAR"))
                        {
                            // The part before the first dot names the system variable. For
                            // example, "Alarm.SYSVAR" looks up "Alarm" on the selected CCU and
                            // substitutes its ID as returned.
                            string[] variableNames = replaceItem.Split('.');
                            string ccuVariableName = variableNames[0];
                            int ccuVariableId = Program.GetSysvarIdByNameAsync(CustomClass.GetInstance().SelectedCcu, ccuVariableName).Result;
                            scriptString = scriptString.Replace(keyword, ccuVariableId.ToString());
                        }
                    }
                    catch
                    {
                        // Any other error for this placeholder is logged, and processing continues
                        // with the next placeholder.
                        System.Console.WriteLine("Error replacing " + replaceItem);
                    }
                }
            }

            // These remove the two-character sequences backslash-n, backslash-t and backslash-r
            // that are written literally in the text. Real control characters are not affected.
            // For example, "a\\nb" becomes "ab".
            scriptString = scriptString.Replace("\\n", "");
            scriptString = scriptString.Replace("\\t", "");
            scriptString = scriptString.Replace("\\r", "");
            // Only real carriage returns and line feeds at the end of the string are trimmed.
            // Those inside the text stay.
            scriptString = scriptString.TrimEnd('\r', '\n');
            return scriptString;
        }
    }
}
