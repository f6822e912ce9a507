using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A presence beacon as stored in the app.
    /// </summary>
    public class PrecenseBeacon : IMarcelloDbEntity
    {
        public Guid ID { get; set; }
    }
}
