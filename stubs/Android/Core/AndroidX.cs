// Stand-in for the Android platform: AndroidX support libraries (AppCompat activity/action bar, Core compat helpers).
using System;
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        ActionBar supportActionBar;

        /// <summary>Non-null after SetSupportActionBar.</summary>
        public ActionBar SupportActionBar => supportActionBar;

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            supportActionBar = toolbar == null ? null : new ActionBar(this, toolbar);
            // As AppCompat: the new toolbar bar builds the options menu again (posted). Set before the
            // first resume, the menu is built then anyway.
            if (supportActionBar != null && (OptionsMenu != null || IsResumed))
                AndroidStub.Device.Post(InvalidateOptionsMenu);
        }
    }

    /// <summary>The AppCompat action bar, backed by a Toolbar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Activity activity;
        string title;

        internal ActionBar(Activity activity, AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            this.activity = activity;
            Toolbar = toolbar;
        }

        /// <summary>Stand-in: the toolbar this action bar stands for.</summary>
        public AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        public bool IsShowing { get; private set; } = true;
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public int HomeAsUpIndicator { get; private set; }
        public bool ShowHideAnimationEnabled { get; private set; }

        public string Title
        {
            get => title ?? activity.Title;
            set => title = value;
        }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
        public void SetShowHideAnimationEnabled(bool enabled) => ShowHideAnimationEnabled = enabled;
        // As AppCompat's toolbar action bar: hiding it hides the toolbar view.
        public void Hide() { IsShowing = false; Toolbar.Visibility = Android.Views.ViewStates.Gone; }
        public void Show() { IsShowing = true; Toolbar.Visibility = Android.Views.ViewStates.Visible; }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
        }

        /// <summary>True once the user has denied the permission before (and it is still not granted).</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            AndroidStub.Device.WasDenied(permission);

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        NotificationManagerCompat() { }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>There is no notification shade here: nothing to cancel.</summary>
        public void CancelAll() { }
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            if (permission == null) throw new ArgumentNullException(nameof(permission));
            return context.CheckSelfPermission(permission);
        }
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 8388611;
    }
}
