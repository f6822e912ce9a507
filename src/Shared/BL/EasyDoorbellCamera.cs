using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A door bell camera as stored in the app.
    /// </summary>
    public class EasyDoorbellCamera : IMarcelloDbEntity
    {
        public Guid ID { get; set; }
    }
}
