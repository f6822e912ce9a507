// Stand-in for the Android platform: Android.OS (Bundle, Build, Environment, binder/parcel interfaces).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        public bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => values.Keys;
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => Get(key) as string;

        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;

        public void PutByteArray(string key, byte[] value) => values[key] = value;
        public byte[] GetByteArray(string key) => Get(key) as byte[];

        public void PutParcelable(string key, IParcelable value) => values[key] = value;
    }

    /// <summary>
    /// Unlike Android, where each API level is a named member, this stub's enum has no named
    /// members; SdkInt is just the configured AndroidStub.Device.SdkLevel cast to it.
    /// </summary>
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidStub.Device.SdkLevel;
        }
    }

    public static class Environment
    {
        /// <summary>The shared storage root: "external" under the device data folder (created on use).</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(AndroidStub.Device.DataDir, "external");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}
