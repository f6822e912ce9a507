// Stand-in for the Android platform: the device/OS side that the host and the tests control
// (resources, UI thread, activity stack, records of toasts, dialogs and external intents).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;

namespace AndroidStub
{
    public static class Device
    {
        // ---------- resources ----------
        static Type resourceClass;
        static Dictionary<string, Dictionary<string, int>> idsByKind;
        static Dictionary<int, string> namesById;
        static Dictionary<string, string> strings;
        static string stringsDir;
        static readonly object resLock = new object();

        public static Type ResourceClass
        {
            get { return resourceClass; }
            set { lock (resLock) { resourceClass = value; idsByKind = null; namesById = null; } }
        }

        public static string ResourceDir = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string AssetsDir = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string DataDir = Path.Combine(Path.GetTempPath(), "BraraNo.Device");

        /// <summary>Package name the app reports (default: the namespace of ResourceClass, lower case).</summary>
        public static string PackageName;
        /// <summary>API level Build.VERSION.SdkInt reports.</summary>
        public static int SdkLevel = 29;

        public static string IpAddress = "127.0.0.1";
        public static string WifiName;
        public static bool IsConnected = true;

        static void LoadIds()
        {
            lock (resLock)
            {
                if (idsByKind != null) return;
                var byKind = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
                var byId = new Dictionary<int, string>();
                if (resourceClass != null)
                {
                    foreach (var nested in resourceClass.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var map = new Dictionary<string, int>();
                        foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                        {
                            if (f.FieldType != typeof(int)) continue;
                            int v = (int)f.GetValue(null);
                            map[f.Name] = v;
                            byId.TryAdd(v, f.Name);
                        }
                        string kind = nested.Name.ToLowerInvariant();
                        byKind[kind] = map;
                        if (kind == "animation") byKind["anim"] = map;
                    }
                }
                idsByKind = byKind;
                namesById = byId;
            }
        }

        public static int ResourceId(string kind, string name)
        {
            LoadIds();
            if (kind == null || name == null) return 0;
            return idsByKind.TryGetValue(kind, out var map) && map.TryGetValue(name, out int id) ? id : 0;
        }

        public static string ResourceName(int id)
        {
            LoadIds();
            return namesById.TryGetValue(id, out var n) ? n : null;
        }

        /// <summary>
        /// An unknown id or a name missing from strings.xml gives null here, whereas Android's
        /// Resources.GetString throws Resources.NotFoundException.
        /// </summary>
        public static string GetString(int id)
        {
            string name = ResourceName(id);
            if (name == null) return null;
            lock (resLock)
            {
                if (strings == null || stringsDir != ResourceDir)
                {
                    var map = new Dictionary<string, string>();
                    string file = Path.Combine(ResourceDir, "values", "strings.xml");
                    if (File.Exists(file))
                    {
                        foreach (var e in XDocument.Load(file).Root.Elements("string"))
                        {
                            string n = (string)e.Attribute("name");
                            if (n != null) map[n] = Unescape(e.Value);
                        }
                    }
                    strings = map;
                    stringsDir = ResourceDir;
                }
                return strings.TryGetValue(name, out var s) ? s : null;
            }
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        // ---------- UI thread ----------
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int busy;
        static long lastActivityTicks = Environment.TickCount64;
        static readonly object threadLock = new object();

        public static readonly List<Exception> Errors = new List<Exception>();

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Device.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static void EnsureThread()
        {
            if (uiThread != null) return;
            lock (threadLock)
            {
                if (uiThread != null) return;
                var t = new Thread(Loop) { IsBackground = true, Name = "Android main thread" };
                uiThread = t;
                t.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref busy, 1);
                // An exception thrown on this UI thread is recorded in Errors and the loop carries
                // on, whereas on Android an uncaught exception on the main thread ends the app.
                try { action(); }
                catch (Exception ex) { lock (Errors) Errors.Add(ex); }
                finally
                {
                    Interlocked.Exchange(ref lastActivityTicks, Environment.TickCount64);
                    Interlocked.Exchange(ref busy, 0);
                }
            }
        }

        public static bool IsMainThread => Thread.CurrentThread == uiThread;

        public static void Post(Action action)
        {
            EnsureThread();
            Interlocked.Exchange(ref lastActivityTicks, Environment.TickCount64);
            queue.Add(action);
        }

        public static void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        public static T Run<T>(Func<T> func)
        {
            EnsureThread();
            if (IsMainThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Returns true once the UI queue has been empty and idle for settleMs; false after timeoutMs.</summary>
        public static bool WaitIdle(int settleMs = 300, int timeoutMs = 15000)
        {
            EnsureThread();
            var start = Environment.TickCount64;
            while (true)
            {
                long now = Environment.TickCount64;
                bool idle = queue.Count == 0 && Volatile.Read(ref busy) == 0;
                if (idle && now - Interlocked.Read(ref lastActivityTicks) >= settleMs) return true;
                if (now - start >= timeoutMs) return false;
                Thread.Sleep(10);
            }
        }

        // ---------- activities ----------
        public static readonly List<Android.App.Activity> Activities = new List<Android.App.Activity>();
        public static Android.App.Activity Top { get { lock (Activities) return Activities.Count > 0 ? Activities[Activities.Count - 1] : null; } }
        public static Android.App.Application Application;

        /// <summary>Starts an activity as the launcher does (on the UI thread; returns after it is resumed).</summary>
        public static void Start(Type activityType, Android.Content.Intent intent = null)
        {
            intent = intent ?? new Android.Content.Intent(Android.App.Application.Context, activityType)
                .SetAction(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher);
            intent.SetClass(Android.App.Application.Context, activityType);
            Run(() => Android.App.Activity.Launch(null, intent, -1));
        }

        /// <summary>Presses Back: cancels the top dialog (when cancelable), else sends the Back key to the top activity.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null) { dialog.OnBackPressed(); return; }
                Top?.OnKeyDown(Android.Views.Keycode.Back, new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Back));
            });
        }

        /// <summary>Answers an external intent that was started for a result (e.g. a file chooser).</summary>
        public static void AnswerExternalIntent(Android.Content.Intent intent, Android.App.Result resultCode, Android.Content.Intent data)
        {
            Run(() =>
            {
                var caller = intent.ResultCaller;
                intent.ResultCaller = null;
                if (caller != null && !caller.IsDestroyed) caller.DeliverResult(intent.ResultRequestCode, resultCode, data);
            });
        }

        // ---------- records ----------
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<Android.App.Dialog> Dialogs = new List<Android.App.Dialog>();
        public static readonly List<Android.Content.Intent> ExternalIntents = new List<Android.Content.Intent>();
        public static readonly List<Android.Content.PM.ShortcutInfo> Shortcuts = new List<Android.Content.PM.ShortcutInfo>();

        // ---------- permissions ----------
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        public static bool GrantAllPermissions = true;
        static readonly HashSet<string> deniedOnce = new HashSet<string>();

        public static bool IsGranted(string permission)
        {
            lock (GrantedPermissions) return GrantAllPermissions || GrantedPermissions.Contains(permission);
        }

        /// <summary>The user's answer to the system's permission prompt: what the host grants; a denial is remembered.</summary>
        public static Android.Content.PM.Permission AskPermission(string permission)
        {
            lock (GrantedPermissions)
            {
                if (IsGranted(permission)) return Android.Content.PM.Permission.Granted;
                deniedOnce.Add(permission);
                return Android.Content.PM.Permission.Denied;
            }
        }

        /// <summary>True once the user has denied the permission before (and it is still not granted).</summary>
        public static bool WasDenied(string permission)
        {
            lock (GrantedPermissions) return deniedOnce.Contains(permission) && !IsGranted(permission);
        }

        /// <summary>Finishes every activity, closes dialogs and clears the records (permissions back to "grant all").</summary>
        public static void Reset()
        {
            Run(() =>
            {
                Android.App.Activity[] all;
                lock (Activities) all = Activities.ToArray();
                for (int i = all.Length - 1; i >= 0; i--) all[i].DestroyNow();
                lock (Activities) Activities.Clear();
                lock (Dialogs) Dialogs.Clear();
            });
            lock (Toasts) Toasts.Clear();
            lock (ExternalIntents) ExternalIntents.Clear();
            lock (Shortcuts) Shortcuts.Clear();
            lock (Errors) Errors.Clear();
            lock (GrantedPermissions) { GrantedPermissions.Clear(); GrantAllPermissions = true; deniedOnce.Clear(); }
        }
    }

    /// <summary>Wraps an array handed to a Java.Lang.Object parameter (IValueCallback.OnReceiveValue(Uri[])).</summary>
    public sealed class JavaArray : Java.Lang.Object
    {
        public JavaArray(Java.Lang.Object[] items) { Items = items; }
        public Java.Lang.Object[] Items { get; }
    }
}
