/*
 * Holds the values of the ZENTRALE section of a start package, keyed in JSON by names such as
 * CCU-ID, Min-Firmware, URL and File-Must-Exist1 to File-Must-Exist10. Map copies each JSON key
 * into the property whose CustomAttribute Member or name matches it, through the string indexer,
 * which converts the value to the property type. A key with no matching property, or with a failed
 * conversion, is logged and skipped, so a partly filled object is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Json;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Unlike StartPackage, its properties carry CustomAttribute names that equal the JSON keys,
    /// which is what lets Map fill them generically.
    /// </summary>
    public class StartPackageCcu : IBusinessEntity
    {

        /// <summary>
        /// The auto-increment key doubles as the CCU-ID field, so Map overwrites any database key
        /// with the value from the reply.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Custom("CCU-ID")]
        public int ID { get; set; }
        [Custom("Min-Firmware")]
        public string MinFirmwareVersionRequired { get; set; }
        [Custom("URL")]
        public string DownloadFirmareUrl { get; set; }
        /// <summary>
        /// Ten fixed slots; a key such as File-Must-Exist11 has no property, so the setter throws
        /// and Map only logs it.
        /// </summary>
        [Custom("File-Must-Exist1")]
        public string FileMustExists1 { get; set; }
        [Custom("File-Must-Exist2")]
        public string FileMustExists2 { get; set; }
        [Custom("File-Must-Exist3")]
        public string FileMustExists3 { get; set; }
        [Custom("File-Must-Exist4")]
        public string FileMustExists4 { get; set; }
        [Custom("File-Must-Exist5")]
        public string FileMustExists5 { get; set; }
        [Custom("File-Must-Exist6")]
        public string FileMustExists6 { get; set; }
        [Custom("File-Must-Exist7")]
        public string FileMustExists7 { get; set; }
        [Custom("File-Must-Exist8")]
        public string FileMustExists8 { get; set; }
        [Custom("File-Must-Exist9")]
        public string FileMustExists9 { get; set; }
        [Custom("File-Must-Exist10")]
        public string FileMustExists10 { get; set; }

        /// <summary>
        /// Same lookup as in StartPackage. "url" and "URL" both reach DownloadFirmareUrl, and ID is
        /// reachable both by its name and by "CCU-ID".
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

            // The data properties here are only string and int, so incoming values take the String
            // or Int32 branch. The JsonValue passed by Map goes to EasyConvert unchanged.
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
                                property.SetValue(this, ((value as System.Collections.IEnumerable).Cast<String>()).ToArray(), null);
                            }
                            else
                                property.SetValue(this, value, null);

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                throw new IndexOutOfRangeException(string.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }

        /// <summary>
        /// Each key is tried on its own: a failure is logged and the loop continues with the next
        /// key, so one bad field never blocks the others.
        /// </summary>
        [Ignore]
        public void Map(JsonValue startPackageCcus)
        {
            foreach (KeyValuePair<string, JsonValue> node in startPackageCcus)
            {
                try
                {
                    // Only the key passes through EasyConvert.ToString here; the value stays a
                    // JsonValue for the setter to convert.
                    this[EasyConvert.ToString(node.Key)] = node.Value;
                }
                catch (Exception)
                {
                    Console.WriteLine(String.Format("Failed to map start package gewerk key '{0}'!", node.Key));
                }
            }
        }
    }
}
