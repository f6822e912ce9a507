// Stand-in for the Android platform (Mono.Android): Android.Views.Window, its layout params and flags, KeyEvent.
using System;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        TranslucentNavigation = 0x08000000,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustPan = 32,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

        public WindowManagerFlags Flags { get; set; }
        public SoftInput SoftInputMode { get; set; }
    }

    /// <summary>
    /// A window: its decor view holds the content the activity (or dialog) sets.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private FrameLayout _decor;

        public Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView => _decor ??= new FrameLayout(Context);

        public View CurrentFocus => DecorView.FindFocus();

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
            => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);

        /// <summary>Inflates the layout as the window's only content.</summary>
        public void SetContentView(int layoutResID)
        {
            // In this stub the layout goes straight into the decor view, replacing whatever it
            // held. On Android the decor view keeps its own frame and the layout goes into a
            // content frame (android.R.id.content) inside it.
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, decor, true);
        }

        public View FindViewById(int id) => DecorView.FindViewById(id);
    }

    public enum KeyEventActions { Down = 0 }

    public enum Keycode { Back = 4 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}
