// Stand-in for the Android platform: Android.Content.Res (app resources and assets read from the output folder).
using System;
using System.IO;
using System.Linq;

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

        public string GetResourceEntryName(int resid)
        {
            return AndroidStub.Device.ResourceName(resid) ?? throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException() { }
            public NotFoundException(string name) : base(name) { }
        }
    }

    /// <summary>The app's Assets folder (AndroidStub.Device.AssetsDir).</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }

        static string Full(string name) => Path.Combine(AndroidStub.Device.AssetsDir, name.Replace('/', Path.DirectorySeparatorChar));

        public Stream Open(string fileName)
        {
            string path = Full(fileName);
            if (!File.Exists(path)) throw new FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            string dir = Full(path ?? "");
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.EnumerateFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }
}
