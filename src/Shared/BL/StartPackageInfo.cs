/*
 * Holds the descriptive header of a start package: name, description, engine version, auth key,
 * subtitle and a push flag. Map receives a named JSON entry and uses only its value, whose
 * key/value pairs go one by one through the string indexer. The indexer matches a property by name
 * or Custom attribute, ignoring case, and converts the value to the property's type. The
 * "PushVorhanden" key is turned into a bool by Map before it reaches the indexer. Each key that
 * fails is logged and the rest still apply.
 */
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;

namespace BraraNo.Shared.BL
{
    public class StartPackageInfo : IBusinessEntity
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Has no Custom attribute, so only a key spelled "Name" in some letter case reaches it.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// German JSON key "Beschreibung" maps here. The English property name "Description"
        /// matches as well.
        /// </summary>
        [Custom("Beschreibung")]
        public string Description { get; set; }
        [Custom("EngineVersion")]
        public string EngineVersion { get; set; }
        [Custom("AuthKey")]
        public string AuthKey { get; set; }
        [Custom("Untertitel")]
        public string SubTitle { get; set; }
        /// <summary>
        /// Filled from "PushVorhanden". Map has already turned the text into true or false, so the
        /// bool branch of the setter receives a real bool.
        /// </summary>
        [Custom("PushVorhanden")]
        public bool PushAvailable { get; set; }
        [Ignore]
        public object this[string ObjectAttribute]
        {
            // Returns the first property, in reflection order, whose name or Custom member equals
            // the key after upper-casing both. For example, "untertitel" returns SubTitle.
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
                // An unknown key throws instead of returning null.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
            set
            {
                // Finds the property the same way as the getter, converts the value to its type,
                // assigns it, and returns at the first match.
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    try
                    {
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // Converter chosen by property type: strings via EasyConvert.ToString,
                            // the push flag via EasyConvert.ToBool. Other types fall through to a
                            // raw assignment.
                            if (propertyInfo.PropertyType == typeof(string)) propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime)) propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
                                DateTime? dt = EasyConvert.ToDateTimeOrNull(value);
                                // A nullable date equal to DateTime.MinValue is stored as null
                                // instead.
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

                            // Later properties are not examined once one has been set.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while converting or assigning propagates to the caller. Map
                        // catches it.
                        throw ex;
                    }
                }
                // Thrown when no property matches. The message carries the key.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }
        [Ignore]
        public void Map(KeyValuePair<string, JsonValue> startPackageInfos)
        {
            // Only the value of the pair is read, and it is enumerated as a JSON object. The
            // pair's own key plays no part in the mapping.
            foreach (KeyValuePair<string, JsonValue> startPackageJsonValues in startPackageInfos.Value)
            {
                try
                {
                    // The push flag arrives as text. It is compared upper-cased, so
                    // "PushVorhanden" in any letter case takes this branch.
                    if (startPackageJsonValues.Key.ToUpper() == "PUSHVORHANDEN")
                    {
                        // Trimmed, case-insensitive "yes" gives true. For example, " Yes " becomes
                        // "YES" and sets true. Any other text, including "no" or an empty value,
                        // sets false.
                        if (EasyConvert.ToString(startPackageJsonValues.Value).Trim().ToUpper() == "YES")
                        {
                            this[EasyConvert.ToString(startPackageJsonValues.Key)] = true;
                        }
                        else
                        {
                            this[EasyConvert.ToString(startPackageJsonValues.Key)] = false;
                        }
                    }
                    else
                    {
                        // Every other key is passed as the raw JSON value, and the setter converts
                        // it to the target property's type.
                        this[EasyConvert.ToString(startPackageJsonValues.Key)] = startPackageJsonValues.Value;
                    }
                }
                catch (Exception)
                {
                    // A key that matches no property or fails to convert is logged and skipped.
                    // Mapping continues with the next key.
                    System.Console.WriteLine(string.Format("Failed to map start package info key '{0}'!", startPackageJsonValues.Key));
                }
            }
        }
    }
}
