// Stand-in for the Android platform (Mono.Android): Android.Views.View, ViewGroup and the view enums.
// Only the members the app calls, plus what the console host needs to drive the views.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum ScrollbarStyles { OutsideOverlay = 0x02000000 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum GravityFlags { Left = 3 }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private bool _focused;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; } = true;
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool FitsSystemWindows { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>Null while the view is not attached to a window (the stand-in has no window tokens).</summary>
        public Android.OS.IBinder WindowToken => null;

        public event EventHandler Click;

        /// <summary>Calls the click handlers, as Android does (the view's enabled state is not checked here).</summary>
        public virtual bool PerformClick()
        {
            var handler = Click;
            if (handler == null) return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetFitsSystemWindows(bool fitSystemWindows) => FitsSystemWindows = fitSystemWindows;

        public bool RequestFocus()
        {
            // Any visible, enabled view takes focus in this stub, whatever kind of view it is.
            // Android's requestFocus returns false for a view that is not focusable, which a plain
            // View is not by default.
            if (Visibility != ViewStates.Visible || !Enabled) return false;
            var root = RootView;
            root.FindFocus()?.ClearFocus();
            _focused = true;
            return true;
        }

        public void ClearFocus() => _focused = false;

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent != null) v = v.Parent;
                return v;
            }
        }

        /// <summary>The focused view in this view's tree, or null.</summary>
        public virtual View FindFocus() => _focused ? this : null;

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        protected internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>Stand-in: this view and every view below it, depth first (for the host and the stand-in's searches).</summary>
        public IEnumerable<View> SelfAndDescendants()
        {
            yield return this;
            if (this is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var view in group.GetChildAt(i).SelfAndDescendants())
                        yield return view;
        }
    }

    public partial class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // In this stub, an index past the child count appends the child. Android appends only
            // for a negative index and throws IndexOutOfBoundsException for an index past the end.
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        public override View FindFocus()
        {
            var self = base.FindFocus();
            if (self != null) return self;
            foreach (var c in _children)
            {
                var f = c.FindFocus();
                if (f != null) return f;
            }
            return null;
        }

        protected internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in _children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }
}
