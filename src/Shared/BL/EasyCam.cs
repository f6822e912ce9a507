using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// An EASY camera as stored in the app.
    /// </summary>
    public class EasyCam : IMarcelloDbEntity
    {
        public Guid ID { get; set; }
    }
}
