/*
 * Holds one room and fills it from JSON by key, as the channel entity does, with an extra
 * template-name step: Map looks each incoming value up in a table of room placeholders and writes
 * the German display name instead when one matches. The indexer resolves a key against property
 * names or a Custom member, so the JSON key EnumInfo lands in Description. It converts the value
 * to the property's type on write.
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
    public class Room : IBusinessEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID
        {
            get; set;
        }

        public string Name { get; set; }

        /// <summary>
        /// Lets the indexer find this property under the key "EnumInfo" as well as "Description".
        /// </summary>
        [Custom("EnumInfo")]
        public string Description { get; set; }

        [Ignore]
        public object this[string ObjectAttribute]
        {
            get
            {
                // Matches name or Custom member ignoring case; the first match in reflection order
                // wins, so "enuminfo" reads Description.
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties())
                {
                    var custom = p.GetCustomAttribute<CustomAttribute>();
                    if (p.Name.ToUpper() == ObjectAttribute.ToUpper() || (custom != null && custom.Member.ToUpper() == ObjectAttribute.ToUpper()))
                    {
                        return p.GetValue(this, null);
                    }
                }
                // Unknown keys throw; Map catches this, logs the key and carries on.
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
                            // Each branch converts through EasyConvert or EasyCrossHelper
                            // according to the declared type; of Room's own ID, Name and
                            // Description, only the int and string branches apply, e.g. Name goes
                            // through EasyConvert.ToString.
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
                                // MinValue is treated like a missing date and stored as null.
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
                                // Needs an enumerable of strings; any other value throws out of
                                // the setter.
                                p.SetValue(this, (value as System.Collections.IEnumerable).Cast<string>().ToArray(), null);
                            }
                            else
                            {
                                p.SetValue(this, value, null);
                            }
                            // Returns after the first matching property, so one key writes one
                            // member; reaching the end of the loop throws below.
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
        public void Map(KeyValuePair<string, System.Json.JsonValue> jsonRooms)
        {
            // Walks the members of the JSON object held in the pair's Value; the pair's own key is
            // ignored.
            foreach (KeyValuePair<string, System.Json.JsonValue> t in jsonRooms.Value)
            {
                try
                {
                    object value = t.Value;
                    // TryGetValue leaves tplName null when the value is not a template key, so the
                    // original value is kept; e.g. "${roomKitchen}" or "roomKitchen" becomes
                    // "Küche", while "Keller" passes through unchanged.
                    GetTemplateNames().TryGetValue(EasyConvert.ToString(t.Value), out var tplName);
                    if (!string.IsNullOrEmpty(tplName))
                    {
                        value = tplName;
                    }
                    // Runs for every key, not only Name, so any value equal to a template key is
                    // replaced, including one in Description.
                    this[EasyConvert.ToString(t.Key)] = value;
                }
                catch (Exception)
                {
                    // A failure on one key is logged, and the remaining keys still map.
                    Console.WriteLine($"Failed to map json Room info key '{t.Key}'!");
                }

            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, which Map does once per JSON member; keys are
        /// exact and case-sensitive, exist in both bare and ${...} form, and a repeated key would
        /// make Add throw.
        /// </summary>
        private Dictionary<string, string> GetTemplateNames()
        {
            var ret = new Dictionary<string, string>();
            ret.Add("roomBathroom", "Badezimmer");
            ret.Add("roomBedroom", "Schlafzimmer");
            ret.Add("roomChildrensRoom1", "Kinderzimmer 1");
            ret.Add("roomChildrensRoom2", "Kinderzimmer 2");
            ret.Add("roomGarage", "Garage");
            ret.Add("roomGarden", "Garten");
            ret.Add("roomHWR", "Hauswirtschaftsraum");
            ret.Add("roomKitchen", "Küche");
            ret.Add("roomLivingRoom", "Wohnzimmer");
            ret.Add("roomOffice", "Büro");
            ret.Add("roomTerrace", "Terasse");
            ret.Add("${roomBathroom}", "Badezimmer");
            ret.Add("${roomBedroom}", "Schlafzimmer");
            ret.Add("${roomChildrensRoom1}", "Kinderzimmer 1");
            ret.Add("${roomChildrensRoom2}", "Kinderzimmer 2");
            ret.Add("${roomGarage}", "Garage");
            ret.Add("${roomGarden}", "Garten");
            ret.Add("${roomHWR}", "Hauswirtschaftsraum");
            ret.Add("${roomKitchen}", "Küche");
            ret.Add("${roomLivingRoom}", "Wohnzimmer");
            ret.Add("${roomOffice}", "Büro");
            ret.Add("${roomTerrace}", "Terasse");
            return ret;
        }


    }
}
