using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A clock widget as stored in the app.
    /// </summary>
    public class ClockWidget : IMarcelloDbEntity
    {
        public Guid ID { get; set; }
    }
}
