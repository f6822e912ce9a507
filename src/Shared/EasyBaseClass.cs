using System;
using System.Linq;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;

namespace BraraNo.Shared
{
    /// <summary>
    /// Base of the stored entities. Its indexer writes a loosely typed value (for example a raw
    /// JSON value) into the property of that name.
    /// </summary>
    public class EasyBaseClass
    {
        /// <summary>
        /// The name matches a property name or its CustomAttribute Member, ignoring case. A value for
        /// a text, bool, date or Guid property is converted to its type, other values are set as
        /// they are; an unknown name or a value that does not fit throws.
        /// </summary>
        public object this[string name]
        {
            set
            {
                var property = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(p => p.CanWrite && p.GetIndexParameters().Length == 0
                        && (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(p.GetCustomAttribute<CustomAttribute>()?.Member, name, StringComparison.OrdinalIgnoreCase)));
                if (property == null)
                {
                    throw new IndexOutOfRangeException($"Index out of range: Property not found: {name}");
                }

                property.SetValue(this, ConvertTo(property.PropertyType, value), null);
            }
        }

        private static object ConvertTo(Type type, object value)
        {
            if (type == typeof(string)) return EasyConvert.ToString(value);
            if (type == typeof(bool)) return EasyConvert.ToBool(value);
            if (type == typeof(DateTime)) return EasyConvert.ToDateTime(value);
            if (type == typeof(DateTime?))
            {
                // Both null and DateTime.MinValue are stored as null.
                var date = EasyConvert.ToDateTimeOrNull(value);
                return date == DateTime.MinValue ? null : date;
            }
            if (type == typeof(Guid))
            {
                return EasyCrossHelper.VerifyGuid(value) ?? throw new FormatException($"'{value}' ist keine Guid");
            }
            return value;
        }
    }
}
