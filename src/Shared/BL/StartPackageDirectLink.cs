/*
 * Holds the source and target component IDs and channels of one direct link, mapped to SQLite and
 * filled from a JSON object. Map passes every key and value unchanged to a string indexer, which
 * finds the property by name or Custom member, ignoring case, and converts the value to the
 * property's type through EasyConvert. A key that matches nothing or fails conversion is logged
 * and skipped.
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
	/// JSON keys reach these properties by Custom name, "Direkt-ID", "QuellDevice", "QuellKanal",
	/// "ZielDevice", "ZielKanal" and "Beschreibung", or by property name; Name has only its
	/// property name.
	/// </summary>
	public class StartPackageDirectLink:IBusinessEntity
	{	
		[PrimaryKey, AutoIncrement]				
		[Custom("Direkt-ID")]
		public int ID { get; set; }
	
		/// <summary>
		/// The IDs and channels are ints, so each JSON value passes through EasyConvert.ToInt32; a
		/// value that method rejects leaves the property unchanged and Map logs the key.
		/// </summary>
		[Custom("QuellDevice")]
		public int SourceComponentId { get; set; }
		
		[Custom("QuellKanal")]
		public int SourceComponentChannel { get; set; }

		[Custom("ZielDevice")]
		public int TargetComponentId { get; set; }
		
		[Custom("ZielKanal")]
		public int TargetComponentChannel { get; set; }
				
		public string Name { get; set; }
		
		[Custom("Beschreibung")]
		public string Description { get; set; }
	
		/// <summary>
		/// Walks GetProperties in order and takes the first property whose name or Custom member
		/// equals the key after upper-casing both; the getter throws IndexOutOfRangeException when
		/// none match, and a null key fails in ToUpper.
		/// </summary>
		[Ignore]
		public object this[string ObjectAttribute]
        {
            get
            {
                foreach (PropertyInfo propertyInfo in GetType().GetProperties())
                {
                    CustomAttribute customAttribute = propertyInfo.GetCustomAttribute<CustomAttribute>();
                    // && binds tighter than ||, so the test is a name match, or a Custom attribute
                    // whose member matches.
                    if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || customAttribute != null &&
                        customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper())
                        return propertyInfo.GetValue(this, null);
                }

                throw new IndexOutOfRangeException($"Index out of range: Property not found: {ObjectAttribute}");
            }
            set
            {
                foreach (PropertyInfo propertyInfo in GetType().GetProperties())
                    try
                    {
                        CustomAttribute customAttribute = propertyInfo.GetCustomAttribute<CustomAttribute>();
                        if (propertyInfo.Name.ToUpper() == ObjectAttribute.ToUpper() || customAttribute != null &&
                            customAttribute.Member.ToUpper() == ObjectAttribute.ToUpper())
                        {
                            // The declared type picks the conversion and is compared exactly, so
                            // nullable types have their own branches; unlisted types are set as
                            // given.
                            if (propertyInfo.PropertyType == typeof(string))
                                propertyInfo.SetValue(this, EasyConvert.ToString(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime))
                                propertyInfo.SetValue(this, EasyConvert.ToDateTime(value), null);
                            else if (propertyInfo.PropertyType == typeof(DateTime?))
                            {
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
                            // Only the first matching property is written.
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A conversion or SetValue error propagates out of the setter; Map catches
                        // it.
                        throw ex;
                    }

                throw new IndexOutOfRangeException($"Index out of range: Property not found: {ObjectAttribute}");
            }
        } 
		
		/// <summary>
		/// Unlike the component and dialog mappers, no value is pre-converted and no key is
		/// special: each JSON pair goes straight to the indexer.
		/// </summary>
		[Ignore]
        public void Map(JsonValue startPackageLinks)
        {
            // The JsonObject cast is outside the per-key try, so a non-object argument throws out
            // of Map; per-key failures are caught and logged, and mapping continues.
            foreach (KeyValuePair<string, JsonValue> item in (JsonObject)startPackageLinks)
                try
                {
                    this[EasyConvert.ToString(item.Key)] = item.Value;
                }
                catch (Exception)
                {
                    Console.WriteLine(string.Format("Failed to map start package info key '{0}'!", item.Key));
                }
        }
    }
}
