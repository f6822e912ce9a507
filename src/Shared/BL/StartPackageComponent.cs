/*
 * Holds one start-package component as a SQLite-mapped entity whose properties can also be read
 * and written by a string key. The indexer resolves a key against each public property's name or
 * its Custom attribute member, ignoring case, and the setter converts the incoming value to the
 * property's declared type through EasyConvert before storing it. Map walks a JSON object and
 * feeds each key and value through that setter, turning YES/NO strings into booleans first and
 * logging, not throwing, for keys that fail. So the JSON keys, including the fifty Suffix-Chn
 * keys, reach the typed properties only through the indexer.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Properties marked [Ignore] are left out of the SQLite mapping, but every public property,
    /// with or without a Custom attribute, is still reachable through the indexer by its own name.
    /// </summary>
    public class StartPackageComponent : EasyBaseClass, IBusinessEntity
    {
        /// <summary>
        /// The Custom member equals the property name, so "ID" in any letter case resolves here,
        /// and a mapped "ID" key overwrites the auto-increment key with EasyConvert.ToInt32 of the
        /// JSON value.
        /// </summary>
        [Custom(nameof(ID))] [PrimaryKey] [AutoIncrement] public int ID { get; set; }

        /// <summary>
        /// Type, EAN and Name carry no Custom attribute, so Map only fills them when the JSON key
        /// equals the property name, ignoring case.
        /// </summary>
        public string Type { get; set; }

        public string EAN { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Reachable only by its property name; a JSON value of YES or NO reaches the setter
        /// already passed through EasyConvert.ToBool by Map.
        /// </summary>
        public bool ConfigurationDone { get; set; }

        public int RoomId { get; set; }

        /// <summary>
        /// Nullable, so the setter converts with EasyConvert.ToBoolOrNull; for "Edit-Name": "yes"
        /// Map first produces a bool with EasyConvert.ToBool, and that bool is what this conversion
        /// receives.
        /// </summary>
        [Custom("Edit-Name")] public bool? EditNameAllowed { get; set; }

        [Custom("Gewerk")] public string Gewerk { get; set; }

        /// <summary>
        /// Keyed "KomponenteIdZuDieserGruppe"; as an int it goes through EasyConvert.ToInt32, and a
        /// value that method rejects makes Map log the key and leave this property unchanged.
        /// </summary>
        [Custom("KomponenteIdZuDieserGruppe")] public int ComponenIdToAddToThisGroup { get; set; }

        [Custom("GruppenName")] public string GroupName { get; set; }

        /// <summary>
        /// Fifty string slots, SuffixChn1 to SuffixChn50, each keyed "Suffix-Chn" plus its number;
        /// the setter stores EasyConvert.ToString of the value, and a key such as "Suffix-Chn51"
        /// matches none of them and is logged by Map.
        /// </summary>
        [Custom("Suffix-Chn1")] public string SuffixChn1 { get; set; }

        [Custom("Suffix-Chn2")] public string SuffixChn2 { get; set; }

        [Custom("Suffix-Chn3")] public string SuffixChn3 { get; set; }

        [Custom("Suffix-Chn4")] public string SuffixChn4 { get; set; }

        [Custom("Suffix-Chn5")] public string SuffixChn5 { get; set; }

        [Custom("Suffix-Chn6")] public string SuffixChn6 { get; set; }

        [Custom("Suffix-Chn7")] public string SuffixChn7 { get; set; }

        [Custom("Suffix-Chn8")] public string SuffixChn8 { get; set; }

        [Custom("Suffix-Chn9")] public string SuffixChn9 { get; set; }

        [Custom("Suffix-Chn10")] public string SuffixChn10 { get; set; }

        [Custom("Suffix-Chn11")] public string SuffixChn11 { get; set; }

        [Custom("Suffix-Chn12")] public string SuffixChn12 { get; set; }

        [Custom("Suffix-Chn13")] public string SuffixChn13 { get; set; }

        [Custom("Suffix-Chn14")] public string SuffixChn14 { get; set; }

        [Custom("Suffix-Chn15")] public string SuffixChn15 { get; set; }

        [Custom("Suffix-Chn16")] public string SuffixChn16 { get; set; }

        [Custom("Suffix-Chn17")] public string SuffixChn17 { get; set; }

        [Custom("Suffix-Chn18")] public string SuffixChn18 { get; set; }

        [Custom("Suffix-Chn19")] public string SuffixChn19 { get; set; }

        [Custom("Suffix-Chn20")] public string SuffixChn20 { get; set; }

        [Custom("Suffix-Chn21")] public string SuffixChn21 { get; set; }

        [Custom("Suffix-Chn22")] public string SuffixChn22 { get; set; }

        [Custom("Suffix-Chn23")] public string SuffixChn23 { get; set; }

        [Custom("Suffix-Chn24")] public string SuffixChn24 { get; set; }

        [Custom("Suffix-Chn25")] public string SuffixChn25 { get; set; }

        [Custom("Suffix-Chn26")] public string SuffixChn26 { get; set; }

        [Custom("Suffix-Chn27")] public string SuffixChn27 { get; set; }

        [Custom("Suffix-Chn28")] public string SuffixChn28 { get; set; }

        [Custom("Suffix-Chn29")] public string SuffixChn29 { get; set; }

        [Custom("Suffix-Chn30")] public string SuffixChn30 { get; set; }

        [Custom("Suffix-Chn31")] public string SuffixChn31 { get; set; }

        [Custom("Suffix-Chn32")] public string SuffixChn32 { get; set; }

        [Custom("Suffix-Chn33")] public string SuffixChn33 { get; set; }

        [Custom("Suffix-Chn34")] public string SuffixChn34 { get; set; }

        [Custom("Suffix-Chn35")] public string SuffixChn35 { get; set; }

        [Custom("Suffix-Chn36")] public string SuffixChn36 { get; set; }

        [Custom("Suffix-Chn37")] public string SuffixChn37 { get; set; }

        [Custom("Suffix-Chn38")] public string SuffixChn38 { get; set; }

        [Custom("Suffix-Chn39")] public string SuffixChn39 { get; set; }

        [Custom("Suffix-Chn40")] public string SuffixChn40 { get; set; }

        [Custom("Suffix-Chn41")] public string SuffixChn41 { get; set; }

        [Custom("Suffix-Chn42")] public string SuffixChn42 { get; set; }

        [Custom("Suffix-Chn43")] public string SuffixChn43 { get; set; }

        [Custom("Suffix-Chn44")] public string SuffixChn44 { get; set; }

        [Custom("Suffix-Chn45")] public string SuffixChn45 { get; set; }

        [Custom("Suffix-Chn46")] public string SuffixChn46 { get; set; }

        [Custom("Suffix-Chn47")] public string SuffixChn47 { get; set; }

        [Custom("Suffix-Chn48")] public string SuffixChn48 { get; set; }

        [Custom("Suffix-Chn49")] public string SuffixChn49 { get; set; }

        [Custom("Suffix-Chn50")] public string SuffixChn50 { get; set; }

        /// <summary>
        /// No conversion branch covers Room or DeviceDescription, so setting either by key stores
        /// the value as given, and a value of another type makes SetValue throw.
        /// </summary>
        [Ignore] public Room ConfiguratedRoom { get; set; }

        [Ignore] public DeviceDescription ConfiguratedDevice { get; set; }

        /// <summary>
        /// Looks a key up in GetProperties order, comparing it with both the property name and the
        /// Custom member after upper-casing each side, so "suffix-chn3" and "SUFFIXCHN3" both reach
        /// SuffixChn3. A null key throws in ToUpper before any match.
        /// </summary>
        [Ignore]
        public object this[string ObjectAttribute]
        {
            get
            {
                foreach (PropertyInfo propertyInfo in GetType().GetProperties())
                {
                    CustomAttribute customAttribute = propertyInfo.GetCustomAttribute<CustomAttribute>();
                    // && binds tighter than ||, so a property matches on its name alone, or on its
                    // Custom member when it has one; the first property that matches wins.
                    if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || customAttribute != null &&
                        customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper())
                        return propertyInfo.GetValue(this, null);
                }

                // Reached when no property matches, for example an unknown JSON key; Map catches
                // this and logs the key.
                throw new IndexOutOfRangeException($"Index out of range: Property not found: {ObjectAttribute}");
            }
            set
            {
                // Uses the same key matching as the getter, then picks a conversion by the exact
                // declared type of the matched property.
                foreach (PropertyInfo propertyInfo in GetType().GetProperties())
                    try
                    {
                        CustomAttribute customAttribute = propertyInfo.GetCustomAttribute<CustomAttribute>();
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || customAttribute != null &&
                            customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper())
                        {
                            // Types are compared exactly, so each nullable type needs its own
                            // branch; any type not listed falls to the last branch and is set
                            // without conversion.
                            if (propertyInfo.PropertyType == typeof(string))
                                propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime))
                                propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
                                // A DateTime? property receives null both when conversion gives
                                // null and when it gives DateTime.MinValue, so DateTime.MinValue
                                // is never stored.
                                var verified = EasyConvert.ToDateTimeOrNull(value);
                                if (verified == null || verified == DateTime.MinValue)
                                    propertyInfo.SetValue(this, null, null);
                                else
                                    propertyInfo.SetValue(this, EasyConvert.ToDateTimeOrNull(value), null);
                            }
                            else if (propertyInfo.PropertyType == typeof(int))
                                propertyInfo.SetValue(this, EasyConvert.ToInt32(value), null);
                            else if (propertyInfo.PropertyType == typeof(int?))
                                propertyInfo.SetValue(this, EasyConvert.ToInt32OrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(decimal))
                                propertyInfo.SetValue(this, EasyConvert.ToDecimal(value), null);
                            else if (propertyInfo.PropertyType == typeof(decimal?))
                                propertyInfo.SetValue(this, EasyConvert.ToDecimalOrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(bool))
                                propertyInfo.SetValue(this, EasyConvert.ToBool(value), null);
                            else if (propertyInfo.PropertyType == typeof(bool?))
                                propertyInfo.SetValue(this, EasyConvert.ToBoolOrNull(value), null);
                            else if (propertyInfo.PropertyType == typeof(Guid))
                                propertyInfo.SetValue(this, value.VerifyGuid(), null);
                            else if (propertyInfo.PropertyType == typeof(Guid?))
                                propertyInfo.SetValue(this, value.VerifyGuid(), null);
                            else if (propertyInfo.PropertyType == typeof(string[]))
                                propertyInfo.SetValue(this, (value as System.Collections.IEnumerable).Cast<string>().ToArray(), null);
                            else
                                propertyInfo.SetValue(this, value, null);
                            // Stops at the first matching property, so one key writes at most one
                            // property.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any conversion or SetValue error leaves the loop and propagates to the
                        // caller; Map catches it per key.
                        throw ex;
                    }
                // Only reached when no property matched the key.
                throw new IndexOutOfRangeException($"Index out of range: Property not found: {ObjectAttribute}");
            }
        }

        /// <summary>
        /// Copies every key of the JSON object into the entity through the indexer; keys are
        /// handled one at a time, so a failing key is logged and the rest are still mapped.
        /// </summary>
        [Ignore]
        public void Map(JsonValue startPackageComponents)
        {
            // The JsonObject cast sits outside the per-key try, so any JsonValue that is not an
            // object throws out of Map instead of being logged.
            foreach (KeyValuePair<string, JsonValue> item in (JsonObject)startPackageComponents)
                try
                {
                    // A value whose text, trimmed and upper-cased, is YES or NO is converted with
                    // EasyConvert.ToBool first, so a bool reaches the setter, which then converts
                    // again for the property's own type, for example ToString for a string
                    // property.
                    if (EasyConvert.ToString(item.Value).Trim().ToUpper() == "YES"
                        || EasyConvert.ToString(item.Value).Trim().ToUpper() == "NO")
                    {
                        this[EasyConvert.ToString(item.Key)] = EasyConvert.ToBool(item.Value);
                    }
                    else
                    {
                        // Other values go in as JsonValue and are converted by the setter
                        // according to the target property's type.
                        this[EasyConvert.ToString(item.Key)] = item.Value;
                    }
                }
                catch (Exception)
                {
                    // Unknown keys and values that fail conversion end up here; the property keeps
                    // its previous value and the next key is processed.
                    Console.WriteLine(string.Format("Failed to map start package components key '{0}'!", item.Key));
                }
        }
    }
}
