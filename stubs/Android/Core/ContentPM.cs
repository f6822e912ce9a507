// Stand-in for the Android platform: Android.Content.PM (package info, permissions, launcher shortcuts, activity attributes' enums).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        readonly Context context;
        internal PackageManager(Context context) { this.context = context; }

        /// <summary>The app's own package: version from the app assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known; Android looks up any installed package.
            if (packageName != context.PackageName) throw new NameNotFoundException(packageName);
            var asm = AndroidStub.Device.ResourceClass?.Assembly ?? Assembly.GetEntryAssembly();
            var version = asm?.GetName().Version ?? new Version(1, 0);
            string name = asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion?.Split('+')[0]
                ?? version.ToString(3);
            // The version comes from the assembly, not a manifest: version 2.3.4 gives VersionCode
            // 2*10000+3*100+4 = 20304.
            return new PackageInfo { PackageName = packageName, VersionName = name, VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(version.Build, 0) };
        }

        public sealed class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class ShortcutInfo : Java.Lang.Object
    {
        ShortcutInfo() { }

        public string Id { get; private set; }
        public string ShortLabel { get; private set; }
        public string LongLabel { get; private set; }
        public Android.Graphics.Drawables.Icon Icon { get; private set; }
        public Intent Intent { get; private set; }

        public override string ToString() => Id + " (" + ShortLabel + ")";

        public class Builder : Java.Lang.Object
        {
            readonly ShortcutInfo info = new ShortcutInfo();

            public Builder(Context context, string id)
            {
                if (string.IsNullOrEmpty(id)) throw new ArgumentException("Shortcut ID must be provided");
                info.Id = id;
            }

            public Builder SetShortLabel(string shortLabel) { info.ShortLabel = shortLabel; return this; }
            public Builder SetLongLabel(string longLabel) { info.LongLabel = longLabel; return this; }
            public Builder SetIcon(Android.Graphics.Drawables.Icon icon) { info.Icon = icon; return this; }
            public Builder SetIntent(Intent intent) { info.Intent = intent; return this; }

            public ShortcutInfo Build()
            {
                if (string.IsNullOrEmpty(info.ShortLabel)) throw new ArgumentException("Shortcut must have a non-empty label");
                if (info.Intent == null) throw new ArgumentNullException("intent", "Shortcut must have an intent");
                return info;
            }
        }
    }

    /// <summary>Dynamic launcher shortcuts, kept in AndroidStub.Device.Shortcuts.</summary>
    public class ShortcutManager : Java.Lang.Object
    {
        internal ShortcutManager() { }

        /// <summary>
        /// Fixed at 5; on Android the limit comes from the system.
        /// </summary>
        public int MaxShortcutCountPerActivity => 5;

        public IList<ShortcutInfo> DynamicShortcuts
        {
            get { lock (AndroidStub.Device.Shortcuts) return AndroidStub.Device.Shortcuts.ToList(); }
        }

        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            var list = AndroidStub.Device.Shortcuts;
            lock (list)
            {
                var distinct = shortcutInfoList.GroupBy(s => s.Id).Select(g => g.Last()).ToList();
                if (distinct.Count > MaxShortcutCountPerActivity) throw new ArgumentException("Max number of dynamic shortcuts exceeded");
                list.Clear();
                list.AddRange(distinct);
            }
            // Always true, as in AddDynamicShortcuts; Android returns false when the call is
            // rate-limited.
            return true;
        }

        /// <summary>Adds or updates (same id) shortcuts; throws when the limit would be exceeded.</summary>
        public bool AddDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            var list = AndroidStub.Device.Shortcuts;
            lock (list)
            {
                var result = list.ToList();
                foreach (var s in shortcutInfoList)
                {
                    int i = result.FindIndex(x => x.Id == s.Id);
                    if (i >= 0) result[i] = s; else result.Add(s);
                }
                if (result.Count > MaxShortcutCountPerActivity) throw new ArgumentException("Max number of dynamic shortcuts exceeded");
                list.Clear();
                list.AddRange(result);
            }
            return true;
        }

        public void RemoveAllDynamicShortcuts()
        {
            lock (AndroidStub.Device.Shortcuts) AndroidStub.Device.Shortcuts.Clear();
        }
    }
}
