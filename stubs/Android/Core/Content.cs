// Stand-in for the Android platform: Android.Content (Context, ContextWrapper, Intent and dialog callbacks).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ShortcutService = "shortcut";
        public const string InputMethodService = "input_method";
        public const string WifiService = "wifi";

        protected Context() { }
        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Context ApplicationContext => (Context)AndroidStub.Device.Application ?? this;

        /// <summary>
        /// Android reports the manifest package; here it is Device.PackageName, else the lowercased
        /// namespace of the resource class (namespace MyApp.Droid gives "myapp.droid"), else "app".
        /// </summary>
        public virtual string PackageName => AndroidStub.Device.PackageName
            ?? AndroidStub.Device.ResourceClass?.Namespace?.ToLowerInvariant() ?? "app";

        Android.Content.PM.PackageManager packageManager;
        public virtual Android.Content.PM.PackageManager PackageManager => packageManager ??= new Android.Content.PM.PackageManager(this);

        Android.Content.Res.Resources resources;
        public virtual Android.Content.Res.Resources Resources => resources ??= new Android.Content.Res.Resources();

        Android.Content.Res.AssetManager assets;
        public virtual Android.Content.Res.AssetManager Assets => assets ??= new Android.Content.Res.AssetManager();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ShortcutService:
                    return AndroidStub.Device.SdkLevel >= 25 ? new Android.Content.PM.ShortcutManager() : null;
                case InputMethodService:
                    // A new manager on every call, here and for wifi; Android hands back a cached
                    // instance.
                    return new Android.Views.InputMethods.InputMethodManager();
                case WifiService:
                    return new Android.Net.Wifi.WifiManager();
                default:
                    return null;
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            // Nothing is delivered to receivers: the intent is only recorded in
            // Device.ExternalIntents.
            lock (AndroidStub.Device.ExternalIntents) AndroidStub.Device.ExternalIntents.Add(intent);
        }

        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            return AndroidStub.Device.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    [Flags]
    public enum ActivityFlags
    {
        ReorderToFront = 0x00020000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT";
        public const string ExtraShortcutName = "android.intent.extra.shortcut.NAME";
        public const string ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;
        readonly List<string> categories = new List<string>();

        /// <summary>Stand-in: the activity class this intent names (null for implicit intents).</summary>
        internal System.Type TargetType;
        /// <summary>Stand-in: who asked for a result, and with which code (StartActivityForResult).</summary>
        internal Android.App.Activity ResultCaller;
        internal int ResultRequestCode;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) => SetClass(packageContext, type);

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ComponentName Component { get; private set; }

        /// <summary>A copy of the extras; null when there are none.</summary>
        public Bundle Extras => extras == null || extras.IsEmpty ? null : new Bundle(extras);

        Bundle E => extras ??= new Bundle();

        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.PutParcelable(name, value); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddCategory(string category) { if (!categories.Contains(category)) categories.Add(category); return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetClass(Context packageContext, System.Type type)
        {
            TargetType = type;
            Component = new ComponentName(packageContext?.PackageName ?? AndroidStub.Device.PackageName, type?.FullName);
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null) chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (categories.Count > 0) parts.Add("cat=[" + string.Join(",", categories) + "]");
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Component != null) parts.Add("cmp=" + Component);
            // Extras are listed key by key with their values; Android's Intent.toString shows only
            // "(has extras)".
            if (extras != null && !extras.IsEmpty) parts.Add("extras={" + string.Join(", ", extras.KeySet().Select(k => k + "=" + extras.Get(k))) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }

        public sealed class ShortcutIconResource : Java.Lang.Object, IParcelable
        {
            public string PackageName { get; private set; }
            public string ResourceName { get; private set; }

            public static ShortcutIconResource FromContext(Context context, int resourceId)
            {
                string name = AndroidStub.Device.ResourceName(resourceId);
                if (name == null) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resourceId.ToString("x"));
                // The type is always drawable, whatever the id's real type; Android's
                // getResourceName reports the id's actual type.
                return new ShortcutIconResource { PackageName = context.PackageName, ResourceName = context.PackageName + ":drawable/" + name };
            }

            public override string ToString() => ResourceName;
        }
    }

    public interface IDialogInterface
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }
}
