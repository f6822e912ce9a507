using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Parameter values of a device as stored in the app; DateUpdated tells when they were saved.
    /// </summary>
    public class DeviceParameterValues : IMarcelloDbEntity
    {
        public Guid ID { get; set; }

        public DateTime DateUpdated { get; set; }
    }
}
