/*
 * Holds one named start package variable as a pair of strings. Map copies a JSON pair directly
 * into Name and Value without going through the indexer. The string indexer still offers access by
 * property name, ignoring case, and converts values assigned through it. A failure in Map is
 * logged and leaves the object as far as it got.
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
    public class StartPackageVariable : IBusinessEntity
    {
        /// <summary>
        /// Row key. It has no Custom attribute, so only "ID" in some letter case reaches it through
        /// the indexer.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Filled from the key of the JSON pair passed to Map.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Filled with the string form of the pair's JSON value. It is always stored as text,
        /// whatever JSON type the value had.
        /// </summary>
        public string Value { get; set; }

        [Ignore]
        public object this[string ObjectAttribute]
        {
            // Returns the first property whose name equals the key once both are upper-cased. With
            // no Custom attributes here, only ID, Name and Value are matched this way.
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
                // Same lookup as the getter. The matched property is converted to its type and
                // set.
                PropertyInfo[] array = GetType().GetProperties();
                for (int i = 0; i < array.Length; i++)
                {
                    PropertyInfo propertyInfo = array[i];
                    try
                    {
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || (propertyInfo.GetCustomAttribute<CustomAttribute>() is CustomAttribute customAttribute && customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // Name and Value take EasyConvert.ToString and ID takes ToInt32. Types
                            // not listed are assigned directly.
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

                            // Returns after setting the first matching property.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A conversion or assignment failure propagates to the caller.
                        throw ex;
                    }
                }
                // Thrown, with the key in the message, when no property matched.
                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }
        /// <summary>
        /// Unlike the other start package types, this Map does not enumerate the value. The pair
        /// itself is one variable.
        /// </summary>
        [Ignore]
        public void Map(KeyValuePair<string, JsonValue> startPackageVariable)
        {
            try
            {
                // Name is assigned before Value. If converting the value fails, Name is already
                // set and Value keeps its earlier content.
                Name = EasyConvert.ToString(startPackageVariable.Key);
                Value = EasyConvert.ToString(startPackageVariable.Value);
            }
            catch (Exception)
            {
                // Failure is logged with the key and is not rethrown to the caller.
                System.Console.WriteLine(string.Format("Failed to map start package variable key '{0}'!", startPackageVariable.Key));
            }
        }
    }
}
