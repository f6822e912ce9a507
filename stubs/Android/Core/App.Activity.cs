// Stand-in for the Android platform: Android.App.Activity with the activity stack and lifecycle the
// system runs (start, ClearTop/SingleTop reuse, finish, results, permissions), all on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public partial class Activity : ContextWrapper
    {
        enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        State state = State.New;
        Activity resultTo;
        int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;
        readonly List<(int RequestCode, Result ResultCode, Intent Data)> pendingResults = new List<(int, Result, Intent)>();
        string title;
        Window window;
        MenuInflater menuInflater;
        FragmentManager fragmentManager;
        ActionBar actionBar;

        public Activity() { }

        public virtual Intent Intent { get; set; }

        public string Title
        {
            get => title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            set => title = value;
        }

        public Window Window => window ??= new Window(this);
        public MenuInflater MenuInflater => menuInflater ??= new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        /// <summary>
        /// An action bar is always created on first use, so this is never null, whereas Android's
        /// Activity.ActionBar is null when the theme provides no action bar.
        /// </summary>
        public ActionBar ActionBar => actionBar ??= new ActionBar();
        public View CurrentFocus => Window.CurrentFocus;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => state == State.Destroyed;

        /// <summary>Stand-in: the options menu, after OnCreateOptionsMenu returned true (else null).</summary>
        public IMenu OptionsMenu { get; private set; }
        /// <summary>Stand-in: true between OnResume and OnPause.</summary>
        public bool IsResumed => state == State.Resumed;

        // ---------- content ----------
        public void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);

        public View FindViewById(int id) => Window.FindViewById(id) ?? actionBar?.CustomView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// The body is empty, so the given enter and exit animations are never applied, whereas
        /// Android uses them for the pending transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        public void InvalidateOptionsMenu()
        {
            // The menu is rebuilt at once with a fresh menu, whereas Android only marks the menu
            // invalid and calls OnCreateOptionsMenu later.
            if (state == State.New || state == State.Destroyed) return;
            var menu = new AndroidStub.Menu();
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        // ---------- overridable lifecycle ----------
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        /// <summary>
        /// These bodies do nothing, so an override that skips the base call still works here,
        /// whereas Android throws SuperNotCalledException when a lifecycle override such as OnStart
        /// or OnResume does not call the base.
        /// </summary>
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Back finishes the activity, as Android's default key handling.</summary>
        public virtual bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        // ---------- actions ----------
        public void RunOnUiThread(Action action)
        {
            if (Device.IsMainThread) action(); else Device.Post(action);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public void StartActivity(Intent intent) => StartFrom(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => StartFrom(this, intent, requestCode);

        /// <summary>Finishes this activity (the stack changes on the UI thread).</summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Device.Post(FinishNow);
        }

        /// <summary>Finishes this activity and every one below it in the task.</summary>
        public void FinishAffinity()
        {
            List<Activity> below;
            lock (Device.Activities)
            {
                int i = Device.Activities.IndexOf(this);
                below = i < 0 ? new List<Activity> { this } : Device.Activities.Take(i + 1).ToList();
            }
            foreach (var a in below) a.IsFinishing = true;
            Device.Post(() => { foreach (var a in Enumerable.Reverse(below)) a.FinishNow(); });
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // No prompt is shown and the activity is not paused. Each answer is read from Device
            // at once and the callback is posted, whereas on Android the system permission dialog
            // pauses the activity until the user answers.
            var results = permissions.Select(Device.AskPermission).ToArray();
            Device.Post(() => { if (!IsDestroyed) OnRequestPermissionsResult(requestCode, permissions, results); });
        }

        // ---------- the system side ----------
        internal static void StartFrom(Context from, Intent intent, int requestCode)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            var caller = from as Activity;
            var target = intent.TargetType;
            if (target == null || target.IsAbstract || !typeof(Activity).IsAssignableFrom(target))
            {
                if (requestCode >= 0 && caller != null)
                {
                    intent.ResultCaller = caller;
                    intent.ResultRequestCode = requestCode;
                }
                lock (Device.ExternalIntents) Device.ExternalIntents.Add(intent);
                return;
            }
            Device.Post(() => Launch(caller, intent, requestCode));
        }

        static List<Activity> Stack() { lock (Device.Activities) return Device.Activities.ToList(); }

        internal static void Launch(Activity caller, Intent intent, int requestCode)
        {
            var type = intent.TargetType;
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attr?.LaunchMode == LaunchMode.SingleTop;
            var stack = Stack().Where(a => !a.IsFinishing).ToList();
            var top = stack.LastOrDefault();

            if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var existing = stack.LastOrDefault(a => a.GetType() == type);
                if (existing != null)
                {
                    top?.PerformPause();
                    foreach (var above in stack.SkipWhile(a => a != existing).Skip(1).Reverse()) above.DestroyNow();
                    if (singleTop)
                    {
                        existing.BringBack(intent);
                        return;
                    }
                    existing.DestroyNow();
                    top = null;
                }
            }
            else if (singleTop && top != null && top.GetType() == type)
            {
                top.PerformPause();
                top.BringBack(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type, nonPublic: true);
            activity.Intent = intent;
            if (requestCode >= 0 && caller != null)
            {
                activity.resultTo = caller;
                activity.requestCode = requestCode;
            }
            top?.PerformPause();
            lock (Device.Activities) Device.Activities.Add(activity);
            activity.PerformCreate();
            if (activity.state == State.Destroyed || activity.IsFinishing) { top?.PerformStop(); return; }
            activity.PerformStart();
            activity.PerformResume();
            top?.PerformStop();
        }

        /// <summary>Brings an instance that stays in the stack to the front again (OnNewIntent when given).</summary>
        void BringBack(Intent newIntent)
        {
            if (state == State.Stopped)
            {
                OnRestart();
                PerformStart();
            }
            if (newIntent != null) OnNewIntent(newIntent);
            foreach (var r in pendingResults.ToList())
            {
                pendingResults.Remove(r);
                OnActivityResult(r.RequestCode, r.ResultCode, r.Data);
            }
            PerformResume();
        }

        void FinishNow()
        {
            if (state == State.Destroyed) return;
            IsFinishing = true;
            bool wasTop = Device.Top == this;
            if (resultTo != null && !resultTo.IsDestroyed)
                resultTo.pendingResults.Add((requestCode, resultCode, resultData));
            resultTo = null;
            PerformPause();
            lock (Device.Activities) Device.Activities.Remove(this);
            if (wasTop)
            {
                var next = Stack().LastOrDefault(a => !a.IsFinishing);
                if (next != null && next.state != State.Resumed) next.BringBack(null);
            }
            PerformStop();
            PerformDestroy();
        }

        internal void DestroyNow()
        {
            if (state == State.Destroyed) return;
            IsFinishing = true;
            resultTo = null;
            PerformPause();
            PerformStop();
            PerformDestroy();
            lock (Device.Activities) Device.Activities.Remove(this);
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data)
        {
            if (state == State.Resumed) OnActivityResult(requestCode, resultCode, data);
            else pendingResults.Add((requestCode, resultCode, data));
        }

        static void Callbacks(Action<Application.IActivityLifecycleCallbacks> call)
        {
            Device.Application?.Dispatch(call);
        }

        void PerformCreate()
        {
            state = State.Created;
            OnCreate(null);
            Callbacks(c => c.OnActivityCreated(this, null));
        }

        void PerformStart()
        {
            OnStart();
            state = State.Started;
            Callbacks(c => c.OnActivityStarted(this));
        }

        void PerformResume()
        {
            if (state == State.Resumed || state == State.Destroyed) return;
            OnResume();
            bool first = state == State.Started && OptionsMenu == null && !menuCreated;
            state = State.Resumed;
            Callbacks(c => c.OnActivityResumed(this));
            if (first)
            {
                menuCreated = true;
                InvalidateOptionsMenu();
            }
        }

        bool menuCreated;

        void PerformPause()
        {
            if (state != State.Resumed) return;
            OnPause();
            state = State.Paused;
            Callbacks(c => c.OnActivityPaused(this));
        }

        void PerformStop()
        {
            if (state != State.Paused && state != State.Started) return;
            OnStop();
            state = State.Stopped;
            Callbacks(c => c.OnActivityStopped(this));
        }

        void PerformDestroy()
        {
            if (state == State.Destroyed || state == State.New) { state = State.Destroyed; return; }
            OnDestroy();
            state = State.Destroyed;
            Callbacks(c => c.OnActivityDestroyed(this));
            foreach (var d in Device.Dialogs.ToList().Where(d => d.Context == this)) d.Dismiss();
        }

        public override string ToString() => GetType().Name;
    }
}
