using System;

namespace Homegear
{
    /// <summary>
    /// Camera model families, told apart by the product name the camera reports.
    /// </summary>
    public static class EasyCamModelTypes
    {
        public enum EasyCamModelType
        {
            Unknown,
            Indoor,
            Dom,
        }

        /// <summary>
        /// "FC2501PA" is the indoor camera and any name containing "Dom" (as in "Dome") a dome
        /// camera; case and surrounding spaces are ignored. Everything else, including no name, is
        /// Unknown.
        /// </summary>
        public static EasyCamModelType TypeByModel(string productName)
        {
            var model = (productName ?? "").Trim();
            if (model.Equals("FC2501PA", StringComparison.OrdinalIgnoreCase))
            {
                return EasyCamModelType.Indoor;
            }
            if (model.IndexOf("Dom", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return EasyCamModelType.Dom;
            }
            return EasyCamModelType.Unknown;
        }
    }
}
