// Stand-in for the Android platform: Android.Content.Res (app resources and assets read from the output folder).
using System;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        internal Resources() { }

        /// <summary>A string from Resources/values/strings.xml, by its Resource.String id.</summary>
        public string GetString(int id)
        {
            return AndroidStub.Device.GetString(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base(name) { }
        }
    }

    /// <summary>The app's Assets folder (AndroidStub.Device.AssetsDir).</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
    }
}
