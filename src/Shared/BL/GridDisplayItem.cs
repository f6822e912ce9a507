using System;
using BraraNo.Shared.BL.Contracts;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// One tile of a screen (View). ItemNo is its place in the grid, counted from 0. The tile shows
    /// the entity of type ClassTypeOfDataForView with the ID IdOfDataForView, or a device
    /// parameter (ParameterIdToShow); its icon may follow a system variable.
    /// </summary>
    public class GridDisplayItem : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==GRIDDISPLAYITEM==EASY";

        public Guid ID { get; set; }
        public Guid ViewId { get; set; }
        public int ItemNo { get; set; }
        public Type ClassTypeOfDataForView { get; set; }
        public Guid? IdOfDataForView { get; set; }
        public Guid? SystemvariableIdForIcon { get; set; }
        public Guid? ParameterIdToShow { get; set; }
    }
}
