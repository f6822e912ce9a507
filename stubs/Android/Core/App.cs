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
    }

    [Flags]
    public enum ActionBarDisplayOptions
    {
        ShowHome = 2,
        ShowTitle = 8,
        ShowCustom = 16,
    }

    /// <summary>The platform action bar of an Activity.</summary>
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        public bool HomeButtonEnabled { get; private set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public ActionBarNavigationMode NavigationMode { get; set; }
        public ActionBarDisplayOptions DisplayOptions { get; set; } = ActionBarDisplayOptions.ShowHome | ActionBarDisplayOptions.ShowTitle;
        public View CustomView { get; private set; }

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            if (view != null && layoutParams != null) view.LayoutParameters = layoutParams;
            CustomView = view;
        }

        public class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity) { Activity = activity; }
        internal Activity Activity { get; }
    }

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }

        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>Shows the dialog made by OnCreateDialog; Show commits on the UI thread, as Android does.</summary>
    public class DialogFragment : Fragment
    {
        public DialogFragment() { }

        public Dialog Dialog { get; private set; }

        bool cancelable = true;
        public bool Cancelable
        {
            get => cancelable;
            set { cancelable = value; Dialog?.SetCancelable(value); }
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        /// <summary>
        /// The tag is ignored and the fragment is never added to the manager, so it cannot be found
        /// by tag; Android adds it under this tag.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Device.Post(() =>
            {
                Activity = manager.Activity;
                OnCreate(null);
                // Only OnCreate, OnCreateDialog and OnStart run here; Android also passes through
                // the attach, view and activity-created callbacks before onStart and resumes after
                // it.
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

        internal void OnDialogDismissed()
        {
            if (Activity == null) return;
            // OnStop and OnDestroy run synchronously inside the dismiss; Android removes the
            // fragment through a transaction, which also passes through onPause and onDetach.
            OnStop();
            OnDestroy();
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
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }
}
