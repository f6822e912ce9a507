/*
 * Holds one start-package dialog as a SQLite-mapped entity and fills it from a JSON object. Keys
 * reach properties through a string indexer that matches the property name or its Custom member
 * ignoring case and converts the value to the property's type, with an added branch that parses
 * the action enum from JSON text. Map treats a "Label" key specially, building a StartPackageLabel
 * for each element, and after mapping a key also downloads the back and overlay images into byte
 * arrays when their URLs are set. Errors in a key, a label or a download are logged to the console
 * and do not stop the remaining keys.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.DL.SQLite;
using BraraNo.Shared.Enums;

namespace BraraNo.Shared.BL
{	
	/// <summary>
	/// [Ignore] keeps a property out of the SQLite mapping; the JSON keys are mostly the Custom
	/// names, such as "Titel" or "Display".
	/// </summary>
	public  class StartPackageDialog: IBusinessEntity
	{	
		/// <summary>
		/// Keyed "Dialog-ID" in JSON; a mapped value overwrites the auto-increment key through
		/// EasyConvert.ToInt32.
		/// </summary>
		[PrimaryKey, AutoIncrement]		
		[Custom("Dialog-ID")]
		public int ID { get; set; }
	
		/// <summary>
		/// Set through the enum branch of the indexer, which strips double quotes from the value's
		/// text and parses it ignoring case; a name that is not a member of
		/// StartPackageDialogActionType makes Enum.Parse throw and Map logs the key.
		/// </summary>
		[Custom("Aktion")]
		public StartPackageDialogActionType Action{ get; set; }
	
		 [Custom("Titel")] 
		public string Title{ get; set; }

		[Custom("Beschreibung")]
		public string Description { get; set; }
	
		/// <summary>
		/// Map downloads this URL into BackImage; a null or empty URL leaves BackImage as it was.
		/// </summary>
		[Custom("BackImage")]
		public string BackImageUrl { get; set; }
	
		[Custom("OverlayImage")]
		public string OverlayImageUrl { get; set; }
	
		/// <summary>
		/// No Custom attribute, so only a JSON key equal to the property name, ignoring case, sets
		/// it.
		/// </summary>
		public int StartPackageDialogLabelsId { get; set; }
	
		/// <summary>
		/// Keyed "Display"; as a bool it is converted with EasyConvert.ToBool, and unlike the
		/// component mapper this Map does no YES/NO pre-conversion.
		/// </summary>
		[Custom("Display")] 
		public bool ShowDialog{ get; set; }
	
		[Custom("Script-ID")] 
		public int ScriptId{ get; set; }
	
		/// <summary>
		/// Raw image bytes downloaded from BackImageUrl by Map and kept out of the SQLite mapping.
		/// </summary>
		[Ignore]
		public byte[] BackImage { get; set; }
	
		[Ignore]
		public byte[] OverlayImage { get; set; }
	
		/// <summary>
		/// Replaced with a new list at the start of every Map call and filled from the "Label"
		/// array.
		/// </summary>
		[Ignore] 
		public List<StartPackageLabel> Labels { get; set; }
		     
        /// <summary>
        /// Finds the first property whose name or Custom member matches the key after upper-casing
        /// both, and throws IndexOutOfRangeException when none match.
        /// </summary>
        [Ignore]
        public object this[string ObjectAttribute]
        {
            get
            {
                foreach (PropertyInfo propertyInfo in GetType().GetProperties())
                {
                    CustomAttribute customAttribute = propertyInfo.GetCustomAttribute<CustomAttribute>();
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
                            // Besides the conversions shared with the other start-package
                            // entities, StartPackageDialogActionType gets its own branch:
                            // JsonValue.ToString yields JSON text, so a string value arrives
                            // wrapped in quotes, which are removed before Enum.Parse; a null value
                            // makes value.ToString() throw.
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
                            else if (propertyInfo.PropertyType == typeof(StartPackageDialogActionType))
                                propertyInfo.SetValue(this,
                                    (StartPackageDialogActionType)Enum.Parse(typeof(StartPackageDialogActionType),
                                        value.ToString().Replace("\"", ""), true), null);
                            else if (propertyInfo.PropertyType == typeof(string[]))
                                propertyInfo.SetValue(this, (value as System.Collections.IEnumerable).Cast<string>().ToArray(), null);
                            else
                                propertyInfo.SetValue(this, value, null);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                throw new IndexOutOfRangeException($"Index out of range: Property not found: {ObjectAttribute}");
            }
        } 

		[Ignore]
        public void Map(JsonValue startPackageDialog)
        {
            // Starting from an empty list means a second Map call does not keep labels from the
            // first.
            Labels = new List<StartPackageLabel>();
            foreach (KeyValuePair<string, JsonValue> item in (JsonObject)startPackageDialog)
            {
                try
                {
                    // The "Label" key, in any letter case, is enumerated as JsonValue elements,
                    // each mapped into its own StartPackageLabel and appended in order; if
                    // enumeration or a label's Map throws, labels added before the failure stay in
                    // the list and the key is logged.
                    if (item.Key.ToUpper() == "LABEL")
                    {
                        foreach (JsonValue label in (System.Collections.IEnumerable)item.Value)
                        {
                            var lbl = new StartPackageLabel();
                            lbl.Map(label);
                            Labels.Add(lbl);
                        }
                    }
                    else
                    {
                        // All other keys go through the indexer as JsonValue.
                        this[EasyConvert.ToString(item.Key)] = item.Value;
                    }
                    // Download errors are caught here, so a failing URL is logged without
                    // abandoning the key being mapped.
                    try
                    {
                        if (!String.IsNullOrEmpty(BackImageUrl))
                            BackImage = BackImageUrl.DownloadImageFromUrl();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error while downloading back image from url {BackImageUrl}, error --->>> {ex.Message}");
                    }

                    try
                    {
                        if (!String.IsNullOrEmpty(OverlayImageUrl))
                            OverlayImage = OverlayImageUrl.DownloadImageFromUrl();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error while downloading overlay image from url {OverlayImageUrl}, error --->>> {ex.Message}");
                    }
                }
                catch
                {
                    // Catches indexer and label failures for this key; the loop continues with the
                    // next key.
                    Console.WriteLine(string.Format("Failed to map start package dialogs key '{0}'!", item.Key));
                }
			}	
        }
	}
}
