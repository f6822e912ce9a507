/*
 * Holds one channel record and fills it from JSON by key. The string indexer matches a key,
 * ignoring case, against property names or a Custom attribute's Member, and converts the incoming
 * value to the property's type on write. Map feeds every key/value pair of a JSON object through
 * that setter, logging and skipping keys it cannot place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    public class Channel : IBusinessEntity
    {
        #region attributes

        /// <summary>
        /// Marked for the SQLite mapping as an auto-incremented primary key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID
        {
            get; set;
        }

        public string Name { get; set; }

        public string HssType { get; set; }

        public int ChnDirection { get; set; }

        public int ChannelType { get; set; }

        public string Address { get; set; }

        public string ChnLabel { get; set; }

        #endregion

        [Ignore]
        public object this[string ObjectAttribute]
        {
            get
            {
                // Walks all public properties in reflection order and returns the first whose name
                // or Custom member equals the key ignoring case, so "chnlabel" reads ChnLabel.
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties())
                {
                    var custom = p.GetCustomAttribute<CustomAttribute>();
                    if (p.Name.ToUpper() == ObjectAttribute.ToUpper() || (custom != null && custom.Member.ToUpper() == ObjectAttribute.ToUpper()))
                    {
                        return p.GetValue(this, null);
                    }
                }
                // An unknown key throws instead of returning null, so a missing property is not
                // confused with a property whose value is null.
                throw new System.IndexOutOfRangeException(String.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
            set
            {
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties())
                {
                    try
                    {
                        var custom = p.GetCustomAttribute<CustomAttribute>();
                        if (p.Name.ToUpper() == ObjectAttribute.ToUpper() || (custom != null && custom.Member.ToUpper() == ObjectAttribute.ToUpper()))
                        {
                            // Converts by the target's declared type so JSON values land as the
                            // right CLR type; e.g. writing to ChannelType goes through
                            // EasyConvert.ToInt32, and writing to Address goes through
                            // EasyConvert.ToString.
                            if (p.PropertyType == typeof(string))
                            {
                                p.SetValue(this, EasyConvert.ToString(value), null);
                            }
                            else if (p.PropertyType == typeof(DateTime))
                            {
                                p.SetValue(this, EasyConvert.ToDateTime(value), null);
                            }
                            else if (p.PropertyType == typeof(DateTime?))
                            {
                                var tmpValue = EasyConvert.ToDateTimeOrNull(value);
                                // A null result or DateTime.MinValue is stored as null, so a
                                // default date never appears as a real value.
                                if (tmpValue == null || tmpValue == DateTime.MinValue)
                                {
                                    p.SetValue(this, null, null);
                                }
                                else
                                {
                                    p.SetValue(this, EasyConvert.ToDateTimeOrNull(value), null);
                                }
                            }
                            else if (p.PropertyType == typeof(int))
                            {
                                p.SetValue(this, EasyConvert.ToInt32(value), null);
                            }
                            else if (p.PropertyType == typeof(int?))
                            {
                                p.SetValue(this, EasyConvert.ToInt32OrNull(value), null);
                            }
                            else if (p.PropertyType == typeof(Decimal))
                            {
                                p.SetValue(this, EasyConvert.ToDecimal(value), null);
                            }
                            else if (p.PropertyType == typeof(Decimal?))
                            {
                                p.SetValue(this, EasyConvert.ToDecimalOrNull(value), null);
                            }
                            else if (p.PropertyType == typeof(bool))
                            {
                                p.SetValue(this, EasyConvert.ToBool(value), null);
                            }
                            else if (p.PropertyType == typeof(bool?))
                            {
                                p.SetValue(this, EasyConvert.ToBoolOrNull(value), null);
                            }
                            else if (p.PropertyType == typeof(Guid))
                            {
                                p.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            }
                            else if (p.PropertyType == typeof(Guid?))
                            {
                                p.SetValue(this, EasyCrossHelper.VerifyGuid(value), null);
                            }
                            else if (p.PropertyType == typeof(string[]))
                            {
                                // Requires an enumerable of strings; a value that is not
                                // enumerable becomes null under "as", and Cast then throws out of
                                // the setter.
                                p.SetValue(this, (value as System.Collections.IEnumerable).Cast<string>().ToArray(), null);
                            }
                            else
                            {
                                // Types without a branch receive the raw value, and SetValue
                                // throws if its type does not fit the property.
                                p.SetValue(this, value, null);
                            }
                            // Stops at the first matching property, so a key sets at most one
                            // member.
                            return;
                        }
                    }
                    catch (Exception structPropEx)
                    {
                        throw structPropEx;
                    }
                }
                throw new System.IndexOutOfRangeException(String.Format("Index out of range: Property not found: {0}", ObjectAttribute));
            }
        }

        [Ignore]
        public void Map(KeyValuePair<string, System.Json.JsonValue> jsonChannels)
        {
            // Iterates the members of the JSON object held in the pair's Value; the pair's own key
            // is not used.
            foreach (KeyValuePair<string, System.Json.JsonValue> t in jsonChannels.Value)
            {
                try
                {
                    // Each key is routed through the indexer, so an unknown key or a failed
                    // conversion only skips that key and the rest still map.
                    this[EasyConvert.ToString(t.Key)] = t.Value;
                }
                catch (Exception)
                {
                    Console.WriteLine($"Failed to map json Room info key '{t.Key}'!");
                }

            }
        }


    }
}
