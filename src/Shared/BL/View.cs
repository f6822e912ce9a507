using System;
using System.Linq;
using MarcelloDB.Attributes;

using BraraNo.Shared.BL.Contracts;
using BraraNo.Shared.CL;

namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Die Klasse View wird im ViewController benötigt um Positionen in der Positionsliste(View.Index) zu finden - außerdem enthält die View noch die Informatione zu Namen/Layout, Farben etc. die für die einzelne View-Klasse notwendig sind.
    /// </summary>
    public class View : EasyBaseClass, IMarcelloDbEntity
    {
        public const string Limiter = "EASY==VIEW==EASY";

        public Guid ID { get; set; }
       
        /// <summary>
        /// Position in the view controller's position list. The controller finds views by this
        /// value.
        /// </summary>
        public int Index { get; set; }
        public int ProfileID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string FilePathToImage { get; set; }
        public string FilePathToImageSmall { get; set; }
        /// <summary>
        /// Text sizes are stored as percentages, with separate values for general, title and value
        /// text.
        /// </summary>
        public int PercentTextSize { get; set; }
        public int PercentTitleTextSize { get; set; }
        public int PercentValueTextSize { get; set; }
        public EasyDisplayLayout Layout { get; set; }
        public bool HideTitles { get; set; }
        public bool ShowOnAppStart { get; set; }
        public bool HideIcons { get; set; }
    }
}
