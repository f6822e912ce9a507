// Stand-in for the Xamarin.Essentials package (served, but its Preferences and Platform throw off
// a device): Preferences persisted to a JSON file in the app's data folder
// (AndroidStub.Device.DataDir), MainThread on the Android stand-in's UI thread, and Platform's
// set-up calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string FileName = "xamarin.essentials.preferences.json";
        static readonly object gate = new object();

        static string FilePath => Path.Combine(AndroidStub.Device.DataDir, FileName);

        // Read from the file on each call, so a new data folder (another run, another test) is seen.
        static JsonObject Load()
        {
            var path = FilePath;
            if (!File.Exists(path))
                return new JsonObject();
            return JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
        }

        static void Save(JsonObject values)
        {
            Directory.CreateDirectory(AndroidStub.Device.DataDir);
            var path = FilePath;
            File.WriteAllText(path + ".tmp", values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(path + ".tmp", path, true);
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                var values = Load();
                return values.TryGetPropertyValue(key, out var node) && node != null ? node.GetValue<T>() : defaultValue;
            }
        }

        static void Set(string key, JsonNode value)
        {
            lock (gate)
            {
                var values = Load();
                // As on Android, setting null removes the key.
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);
        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static void Set(string key, string value) => Set(key, value == null ? null : JsonValue.Create(value));
        public static void Set(string key, bool value) => Set(key, JsonValue.Create(value));
        public static void Set(string key, int value) => Set(key, JsonValue.Create(value));
    }

    public static class MainThread
    {
        public static bool IsMainThread => AndroidStub.Device.IsMainThread;

        /// <summary>Runs the action at once on the main thread, else queues it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                AndroidStub.Device.Post(action);
        }
    }

    public static class Platform
    {
        static Activity currentActivity;

        /// <summary>Remembers the activity the library works with.</summary>
        public static void Init(Activity activity, Bundle bundle) => currentActivity = activity;

        /// <summary>
        /// Finishes permission requests made through this library; the app makes none, so there
        /// is nothing pending to finish.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
