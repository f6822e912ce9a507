// Stand-in for the Android platform: Android.App (Application, action bar, fragments, manifest attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStub;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Device.Application = this; }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Device.Application = this;
        }

        /// <summary>The application context (a plain Application when the host created none).</summary>
        public static Context Context => Device.Application ?? new Application();

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks) callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks) callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] all;
            lock (callbacks) all = callbacks.ToArray();
            foreach (var c in all) call(c);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public enum ActionBarNavigationMode
    {
        Standard = 0,
        List = 1,
        Tabs = 2,
    }

    [Flags]
    public enum ActionBarDisplayOptions
    {
        UseLogo = 1,
        ShowHome = 2,
        HomeAsUp = 4,
        ShowTitle = 8,
        ShowCustom = 16,
    }

    /// <summary>The platform action bar of an Activity.</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;

        internal ActionBar(Activity activity) { this.activity = activity; }

        public bool HomeButtonEnabled { get; private set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public ActionBarNavigationMode NavigationMode { get; set; }
        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
        public View CustomView { get; private set; }
        public string Title => activity.Title;

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            if (view != null && layoutParams != null) view.LayoutParameters = layoutParams;
            CustomView = view;
        }

        public void SetCustomView(View view) => CustomView = view;

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity) { Activity = activity; }
        internal Activity Activity { get; }
        readonly Dictionary<string, Fragment> byTag = new Dictionary<string, Fragment>();

        public Fragment FindFragmentByTag(string tag)
        {
            lock (byTag) return tag != null && byTag.TryGetValue(tag, out var f) ? f : null;
        }

        internal void Add(Fragment f)
        {
            if (f.Tag != null) lock (byTag) byTag[f.Tag] = f;
        }

        internal void Remove(Fragment f)
        {
            if (f.Tag != null) lock (byTag) if (byTag.TryGetValue(f.Tag, out var g) && g == f) byTag.Remove(f.Tag);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }

        public Activity Activity { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>Shows the dialog made by OnCreateDialog; Show commits on the UI thread, as Android does.</summary>
    public class DialogFragment : Fragment
    {
        FragmentManager manager;

        public DialogFragment() { }

        public Dialog Dialog { get; private set; }

        bool cancelable = true;
        public bool Cancelable
        {
            get => cancelable;
            set { cancelable = value; Dialog?.SetCancelable(value); }
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag)
        {
            this.manager = manager;
            Tag = tag;
            Device.Post(() =>
            {
                Activity = manager.Activity;
                manager.Add(this);
                OnCreate(null);
                Dialog = OnCreateDialog(null);
                Dialog.SetCancelable(cancelable);
                Dialog.OwnerFragment = this;
                OnStart();
            });
        }

        /// <summary>Shows the dialog: the base of OnStart.</summary>
        public override void OnStart()
        {
            if (Dialog != null && !Dialog.IsShowing) Dialog.Show();
        }

        public void Dismiss() => Dialog?.Dismiss();

        internal void OnDialogDismissed()
        {
            if (Activity == null) return;
            OnStop();
            OnDestroy();
            manager?.Remove(this);
            Activity = null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }
}
