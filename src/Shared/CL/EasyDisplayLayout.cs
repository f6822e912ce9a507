using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.CL
{
    /// <summary>
    /// Grid of a screen: Columns x Rows tiles.
    /// </summary>
    public class EasyDisplayLayout : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==DISPLAYLAYOUT==EASY";

        public Guid ID { get; set; }
        public int Columns { get; set; }
        public int Rows { get; set; }
    }
}
