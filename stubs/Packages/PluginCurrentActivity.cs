// Stand-in for the Plugin.CurrentActivity package (not served here): holds the foreground
// activity, which the app's MainApplication keeps up to date from its lifecycle callbacks.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    sealed class CurrentActivityImplementation : ICurrentActivity
    {
        readonly object gate = new object();
        Activity activity;

        public Activity Activity
        {
            get { lock (gate) return activity; }
            set { lock (gate) activity = value; }
        }

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
