/*
 * Holds one device or channel description from a CCU interface, filled by MapDeviceDescription
 * from an XML-RPC struct. Properties can also be read by name through the indexer, which accepts
 * the struct's own keys via CustomAttribute. Equality and hashing go by Address only, while ID is
 * a separate Guid key for storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraraNo.Shared.BL.Attributes;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Description of a device or channel as a CCU interface sends it with newDevices. Two
    /// descriptions are equal when their ADDRESS is.
    /// </summary>
    public class DeviceDescription : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==DEVICEDESCRIPTION==EASY";

        public DeviceDescription()
        {
            // Each new instance gets a fresh Guid, whatever its Address, so two equal descriptions
            // still have different IDs.
            ID = Guid.NewGuid();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        [Custom("TYPE")]
        public string DeviceType { get; set; }

        public int Version { get; set; }

        public string Parent { get; set; }

        [Custom("PARENT_TYPE")]
        public string ParentType { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Starts empty so a description that was never mapped has a list here rather than null.
        /// </summary>
        public List<string> Children { get; set; } = new List<string>();

        public List<string> Paramsets { get; set; } = new List<string>();

        public string Firmware { get; set; }

        public int Flags { get; set; }

        public int Direction { get; set; }

        public string Interface { get; set; }

        /// <summary>
        /// Takes the members of one XML-RPC device description struct. Missing keys give empty
        /// values.
        /// </summary>
        public void MapDeviceDescription(Hashtable values)
        {
            // Hashtable indexing returns null for a missing key instead of throwing, so an absent
            // member reaches EasyConvert as null.
            Address = EasyConvert.ToString(values["ADDRESS"]);
            DeviceType = EasyConvert.ToString(values["TYPE"]);
            Version = EasyConvert.ToInt32(values["VERSION"]);
            Parent = EasyConvert.ToString(values["PARENT"]);
            ParentType = EasyConvert.ToString(values["PARENT_TYPE"]);
            Index = EasyConvert.ToInt32(values["INDEX"]);
            Children = ToStringList(values["CHILDREN"]);
            Paramsets = ToStringList(values["PARAMSETS"]);
            Firmware = EasyConvert.ToString(values["FIRMWARE"]);
            Flags = EasyConvert.ToInt32(values["FLAGS"]);
            Direction = EasyConvert.ToInt32(values["DIRECTION"]);
            Interface = EasyConvert.ToString(values["INTERFACE"]);
        }

        private static List<string> ToStringList(object value)
        {
            // A null or non-enumerable value gives an empty list. For example, CHILDREN holding
            // "ABC:0" and "ABC:1" gives those two strings.
            return (value as IEnumerable)?.Cast<object>().Select(x => EasyConvert.ToString(x)).ToList() ?? new List<string>();
        }

        /// <summary>
        /// A name matches a property name or its CustomAttribute Member, ignoring case, so "TYPE"
        /// reads DeviceType. An unknown name throws IndexOutOfRangeException.
        /// </summary>
        public new object this[string propertyName]
        {
            get
            {
                foreach (PropertyInfo p in this.GetType().GetProperties())
                {
                    var custom = p.GetCustomAttribute<CustomAttribute>();
                    // Skips the indexer itself, since GetValue with no index arguments would throw
                    // for it. Both sides are upper-cased, so "parent_type" finds ParentType
                    // through its Custom member.
                    if (p.GetIndexParameters().Length == 0 && (p.Name.ToUpper() == propertyName.ToUpper() || (custom != null && custom.Member.ToUpper() == propertyName.ToUpper())))
                    {
                        return p.GetValue(this, null);
                    }
                }
                throw new IndexOutOfRangeException(String.Format("Index out of range: Property not found: {0}", propertyName));
            }
        }

        public override bool Equals(object obj)
        {
            // Two descriptions whose Address is null count as equal.
            return obj is DeviceDescription other && other.Address == Address;
        }

        public override int GetHashCode()
        {
            // Hashes Address to stay consistent with Equals; a null Address hashes to 0.
            return Address?.GetHashCode() ?? 0;
        }
    }
}
