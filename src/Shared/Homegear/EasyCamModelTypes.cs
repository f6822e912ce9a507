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
            Outdoor,
        }

        /// <summary>
        /// "FC2501PA" is the indoor camera, "Hi3516a IP Camera" the outdoor camera, and any name
        /// containing "Dom" (as in "Dome") a dome camera; case and surrounding spaces are ignored.
        /// Everything else, including no name, is Unknown.
        /// </summary>
        public static EasyCamModelType TypeByModel(string productName)
        {
            var model = (productName ?? "").Trim();
            if (model.Equals("FC2501PA", StringComparison.OrdinalIgnoreCase))
            {
                return EasyCamModelType.Indoor;
            }
            if (model.Equals("Hi3516a IP Camera", StringComparison.OrdinalIgnoreCase))
            {
                return EasyCamModelType.Outdoor;
            }
            if (model.IndexOf("Dom", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return EasyCamModelType.Dom;
            }
            return EasyCamModelType.Unknown;
        }
    }
}
