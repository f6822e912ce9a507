using Android.Content;
using Android.Graphics;
using BraraNo.Shared.BL;
using Newtonsoft.Json;

namespace BraraNo.Shared
{
    /// <summary>
    /// Holds what the app has chosen at run time: the unit and device in use, the customer's start
    /// package, and the EASY fonts loaded from the assets.
    /// </summary>
    public class CustomClass
    {
        private const string FontRegularAsset = "EASY-Regular.ttf";
        private const string FontItalicAsset = "EASY-Italic.ttf";

        private static readonly object _lock = new object();
        private static CustomClass _instance;

        private Typeface _easyFontRegular;
        private Typeface _easyFontItalic;

        public static CustomClass GetInstance()
        {
            lock (_lock)
            {
                return _instance = _instance ?? new CustomClass();
            }
        }

        /// <summary>
        /// The activity the smart-home screen last set. Fonts are loaded through its assets, or
        /// through the application's when it is not set.
        /// </summary>
        public static Context Context { get; set; }

        public CCU SelectedCcu { get; set; }

        public StartPackage CustomersPackage { get; set; }

        public DeviceDescription SelectedDevice { get; set; }

        [JsonIgnore]
        public Typeface EASYFontRegular => _easyFontRegular = _easyFontRegular ?? LoadFont(FontRegularAsset);

        [JsonIgnore]
        public Typeface EASYFontItalic => _easyFontItalic = _easyFontItalic ?? LoadFont(FontItalicAsset);

        private static Typeface LoadFont(string asset)
        {
            var context = Context ?? Android.App.Application.Context;
            return Typeface.CreateFromAsset(context.Assets, asset);
        }
    }
}
