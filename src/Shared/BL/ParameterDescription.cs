using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// One value (datapoint) of a device channel on a CCU, shown on a tile. The CCU's events and
    /// reads replace Value; the value before moves to LastValue.
    /// </summary>
    public class ParameterDescription : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==PARAMETERDESCRIPTION==EASY";

        public Guid ID { get; set; }

        /// <summary>
        /// Serial number of the CCU the parameter belongs to (CCU.Serialnumber).
        /// </summary>
        public string CcuSerialNo { get; set; }

        /// <summary>
        /// Interface name as the CCU gives it ("BidCos-RF", "HmIP-RF", …); picks the proxy.
        /// </summary>
        public string Interface { get; set; }

        public string ChannelAddress { get; set; }

        /// <summary>
        /// The value key as stored: "STATE", or a full datapoint name such as
        /// "BidCos-RF.LEQ0123456:1.STATE".
        /// </summary>
        public string ValueKey { get; set; }

        /// <summary>
        /// The value key without interface and address (the part after the last '.'), as events
        /// and getValue name it.
        /// </summary>
        public string ValueKeyFiltered => ValueKey?.Substring(ValueKey.LastIndexOf('.') + 1);

        public string Value { get; set; }

        public string LastValue { get; set; }

        public string Unit { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
