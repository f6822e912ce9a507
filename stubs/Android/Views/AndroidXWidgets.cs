// Stand-in for AndroidX (AppCompat widgets, DrawerLayout) and Google Material (NavigationView, TextInputLayout):
// only the members the app calls, plus what the console host needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    /// <summary>A toolbar; a non-empty Title is shown by a TextView child, as on Android.</summary>
    public class Toolbar : ViewGroup
    {
        private TextView _titleView;

        public Toolbar(Context context) : base(context) { }

        public string Title
        {
            get => _titleView?.Text;
            set
            {
                if (string.IsNullOrEmpty(value) && _titleView == null) return;
                if (_titleView == null)
                {
                    _titleView = new TextView(Context);
                    AddView(_titleView, 0);
                }
                _titleView.Text = value;
            }
        }

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            var title = AndroidStub.Xml.Text(el, "title");
            if (title != null) Title = title;
        }
    }

    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<int> _open = new HashSet<int>();

        public DrawerLayout(Context context) : base(context) { }

        public void OpenDrawer(int gravity) => _open.Add(gravity);

        public void CloseDrawers() => _open.Clear();

        public bool IsDrawerOpen(int drawerGravity) => _open.Contains(drawerGravity);
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>
    /// The navigation drawer's view: header views (app:headerLayout, shown as children) and a menu (app:menu).
    /// </summary>
    public class NavigationView : FrameLayout
    {
        private readonly List<View> _headers = new List<View>();
        private readonly AndroidStub.Menu _menu = new AndroidStub.Menu();

        public NavigationView(Context context) : base(context) { }

        public IMenu Menu => _menu;

        public View GetHeaderView(int index) => index >= 0 && index < _headers.Count ? _headers[index] : null;

        public View InflateHeaderView(int res)
        {
            var header = LayoutInflater.From(Context).Inflate(res, this, false);
            _headers.Add(header);
            AddView(header, _headers.Count - 1);
            return header;
        }

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, _menu);

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        /// <summary>
        /// Stand-in entry for the host: a tap on the menu item with this id (also inside sub-menus).
        /// Returns false if no such visible, enabled item exists or nobody handles the selection.
        /// </summary>
        public bool PerformItemSelected(int itemId)
        {
            var item = _menu.FindItem(itemId) as AndroidStub.MenuItem;
            if (item == null || !item.IsVisible || !item.IsEnabled) return false;
            var handler = NavigationItemSelected;
            if (handler == null) return false;
            var args = new NavigationItemSelectedEventArgs(true, item);
            handler(this, args);
            return args.Handled;
        }

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            var header = AndroidStub.Xml.RefName(AndroidStub.Xml.Attr(el, "headerLayout"), "layout");
            if (header != 0) InflateHeaderView(header);
            var menu = AndroidStub.Xml.RefName(AndroidStub.Xml.Attr(el, "menu"), "menu");
            if (menu != 0) InflateMenu(menu);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Google.Android.Material.TextField
{
    /// <summary>A text field frame: its EditText child, a hint and an error text.</summary>
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        /// <summary>The EditText inside (null until one is added).</summary>
        public EditText EditText => SelfAndDescendants().OfType<EditText>().FirstOrDefault();

        public string Hint { get; set; }
        public global::Android.Graphics.Typeface Typeface { get; set; }
        public bool ErrorEnabled { get; set; }

        /// <summary>The error shown below the field; "" or null clears it.</summary>
        public string Error { get; set; }

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            // As in Material: the hint moves from the EditText to the layout.
            if (child is EditText e && Hint == null && e.Hint != null)
            {
                Hint = e.Hint;
                e.Hint = null;
            }
        }

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            Hint = AndroidStub.Xml.Text(el, "hint");
            ErrorEnabled = AndroidStub.Xml.Bool(el, "errorEnabled", false);
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
    }
}
