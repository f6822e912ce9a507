// Stand-in for the Android platform: the Java.* binding namespaces (Java.Lang, Java.IO, Java.Util, Java.Nio.FileNio).
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type.</summary>
    public class Object : IDisposable
    {
        public Object() { }
        protected Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

        public IntPtr Handle { get; }

        public virtual void Dispose() { }

        public static implicit operator Object(Object[] array) => array == null ? null : new AndroidStub.JavaArray(array);
    }

    public interface ICharSequence
    {
        int Length();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
        public string Language => culture.TwoLetterISOLanguageName;
        public override string ToString() => culture.Name.Replace('-', '_');
    }
}

namespace Java.Nio.FileNio
{
    public static class Files
    {
        public static bool Exists(Java.IO.File file) => file.Exists();
    }
}
