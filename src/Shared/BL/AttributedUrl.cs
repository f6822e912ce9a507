using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// A URL with its attribution, as stored in the app.
    /// </summary>
    public class AttributedUrl : IMarcelloDbEntity
    {
        public Guid ID { get; set; }
    }
}
