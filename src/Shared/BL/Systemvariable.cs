using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A system variable of the CCU as shown on a tile. Type is the CCU's value type (2 logic,
    /// 4 number, 16 value list, 20 text); Value holds the state as the CCU wrote it.
    /// </summary>
    public class Systemvariable : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==SYSTEMVARIABLE==EASY";

        public Guid ID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Value { get; set; }
        public string LastValue { get; set; }

        /// <summary>
        /// Serial number of the CCU the variable belongs to (CCU.Serialnumber).
        /// </summary>
        public string CcuSerialNumber { get; set; }
        public DateTime DateUpdated { get; set; }
    }
}
