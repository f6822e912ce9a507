/*
 * Holds one dialog label of a start package: its ID, name and an optional dialog to jump to. Map
 * enumerates a JSON object and writes each key through the string indexer. The indexer finds a
 * property by name or Custom attribute, ignoring case, and converts the value to the property's
 * type. The "Display" key is first reduced to a bool by Map, with only "no" giving false. Keys
 * that fail are logged and do not stop the rest.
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
    public class StartPackageLabel : IBusinessEntity
    {
        /// <summary>
        /// "Dialog-ID" in the JSON fills this key. "ID" matches as the property name too.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Custom("Dialog-ID")]
        public int ID { get; set; }
        /// <summary>
        /// No Custom attribute, so only the key "Name" in some letter case matches.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The key "JumpTo" sets this. It is nullable and filled through EasyConvert.ToInt32OrNull,
        /// so a label can carry no jump target.
        /// </summary>
        [Custom("JumpTo")]
        public int? JumpToStartPackageDialogId { get; set; }
        [Ignore]
        public object this[string ObjectAttribute]
        {
            // Returns the first property whose name or Custom member equals the key once both are
            // upper-cased. For example, "jumpto" returns JumpToStartPackageDialogId.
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
                // No match makes the getter throw rather than return null.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
            set
            {
                // Uses the same matching as the getter. The first matching property is converted
                // and set.
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    try
                    {
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // The branch is picked by the declared property type: ID goes through
                            // ToInt32 and JumpTo through ToInt32OrNull. Types not listed are
                            // assigned without conversion.
                            if (propertyInfo.PropertyType == typeof(string)) propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime)) propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
                                DateTime? dt = EasyConvert.ToDateTimeOrNull(value);
                                // A nullable date equal to DateTime.MinValue is written as null.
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

                            // Returns after the first match, so no second property is touched.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error while converting or setting the matched property propagates to
                        // the caller, where Map logs it.
                        throw ex;
                    }
                }
                // Thrown with the key in the message when nothing matched.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }
        [Ignore]
        public void Map(JsonValue startPackageLabel)
        {
            // Expects a JSON object. Each key/value pair is handled in its own try, so one failure
            // does not end the loop.
            foreach (KeyValuePair<string, JsonValue> startPackageJsonValues in startPackageLabel)
            {
                try
                {
                    // The key is compared upper-cased, so "display", "Display" and "DISPLAY" all
                    // take this branch.
                    if (startPackageJsonValues.Key.ToUpper() == "DISPLAY")
                    {
                        // Only trimmed, case-insensitive "no" gives false. For example, " No "
                        // gives false, while "yes", "0" or an empty text give true.
                        if (EasyConvert.ToString(startPackageJsonValues.Value).Trim().ToUpper() == "NO")
                        {
                            this[EasyConvert.ToString(startPackageJsonValues.Key)] = false;
                        }
                        else
                        {
                            this[EasyConvert.ToString(startPackageJsonValues.Key)] = true;
                        }
                    }
                    else
                    {
                        // Every other key passes its raw JSON value, which the setter converts to
                        // the property's type.
                        this[EasyConvert.ToString(startPackageJsonValues.Key)] = startPackageJsonValues.Value;
                    }
                }
                catch (Exception)
                {
                    // A failed key is logged and skipped, and values already set stay in place.
                    System.Console.WriteLine(string.Format("Failed to map start package info key '{0}'!", startPackageJsonValues.Key));
                }
            }
        }
    }
}
