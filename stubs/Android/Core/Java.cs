// Stand-in for the Android platform: the Java.* binding namespaces (Java.Lang, Java.IO).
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
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }
}
