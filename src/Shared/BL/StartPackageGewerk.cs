/*
 * Holds one trade entry of a start package and fills it from a JSON object. Map walks the object's
 * key/value pairs and hands each one to the string indexer. The indexer finds a property by its
 * own name or by its Custom attribute name, ignoring case, and converts the incoming value to that
 * property's type before setting it. Keys that match nothing or fail to convert are logged by Map
 * and skipped, so the remaining keys are still applied.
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
    public class StartPackageGewerk : IBusinessEntity
    {
        /// <summary>
        /// Row key. The JSON key "Gewerk-ID" reaches it through the Custom attribute: "gewerk-id"
        /// and "GEWERK-ID" both upper-case to the same text, and the plain property name "ID"
        /// matches too.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Custom("Gewerk-ID")]
        public int ID { get; set; }
        /// <summary>
        /// Matched by "Name" in any letter case, both through the property name and through its
        /// identical Custom name.
        /// </summary>
        [Custom("Name")]
        public string Name { get; set; }
        [Ignore]
        public object this[string ObjectAttribute]
        {
            // Returns the value of the first public property, in reflection order, whose name or
            // Custom attribute member equals the key once both are upper-cased.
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
                // Reached only when no property matched, so a caller gets an exception rather than
                // null for an unknown key.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
            set
            {
                // Uses the same lookup as the getter. The first match is converted and assigned,
                // and then the setter returns.
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    try
                    {
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // The property's type picks the converter. For example, a JSON value
                            // for ID goes through EasyConvert.ToInt32, because
                            // PropertyInfo.SetValue with a value of the wrong type throws. Types
                            // not listed are assigned as they come.
                            if (propertyInfo.PropertyType == typeof(string)) propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime)) propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
                                DateTime? dt = EasyConvert.ToDateTimeOrNull(value);
                                // A nullable date that converts to DateTime.MinValue is stored as
                                // null, so the property never keeps that minimum date as a real
                                // value.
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

                            // Stops at the first match, so no later property with the same name or
                            // Custom member is set.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A conversion or assignment failure for the matched property leaves the
                        // setter here and reaches the caller, such as the catch in Map.
                        throw ex;
                    }
                }
                // No property matched the key. Map catches this and logs the key.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }
        [Ignore]
        public void Map(JsonValue startPackageGewerke)
        {
            // Enumerates the JSON value as key/value pairs, so it expects a JSON object. Each key
            // is written on its own.
            foreach (KeyValuePair<string, JsonValue> gewerk in startPackageGewerke)
            {
                try
                {
                    this[EasyConvert.ToString(gewerk.Key)] = gewerk.Value;
                }
                catch (Exception)
                {
                    // A failed key is logged and skipped. Properties set by earlier keys keep
                    // their values, and later keys are still processed.
                    System.Console.WriteLine(string.Format("Failed to map start package gewerk key '{0}'!", gewerk.Key));
                }
            }
        }
    }
}
