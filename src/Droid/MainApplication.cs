/*
 * Application subclass that initializes Firebase once per process and keeps CrossCurrentActivity
 * pointed at the latest created, started or resumed activity. It registers itself for activity
 * lifecycle callbacks in OnCreate and unregisters in OnTerminate. The remaining callbacks do
 * nothing.
 */
using System;
using Android.Runtime;
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Firebase;

namespace BraraNo.Droid
{
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The runtime creates the managed application object through this (IntPtr,
        /// JniHandleOwnership) constructor.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Application.OnCreate runs before any activity is created, so Firebase is ready
            // before the splash screen starts.
            FirebaseApp.InitializeApp(Android.App.Application.Context);

            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Android.App.Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Android.App.Activity activity)
        {
        }

        public void OnActivityPaused(Android.App.Activity activity)
        {
        }

        public void OnActivityResumed(Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Android.App.Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Android.App.Activity activity)
        {
        }
    }
}
