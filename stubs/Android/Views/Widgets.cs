// Stand-in for the Android platform (Mono.Android): Android.Widget (text views, buttons, images, layouts,
// list views with adapters, toasts). Only the members the app calls, plus what the console host needs.
using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context) { }

        /// <summary>Never null. Setting it raises TextChanged, as Android's setText does for every call.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var before = _text.Length;
                _text = value ?? "";
                OnTextChanged(_text, 0, before, _text.Length);
            }
        }

        public string Hint { get; set; }
        public Android.Graphics.Typeface Typeface { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; } = ImeAction.Unspecified;
        /// <summary>
        /// TextSize returns the number passed to SetTextSize, in whatever unit was given. Android's
        /// TextSize is always in pixels, so with sp or dip units the two differ.
        /// </summary>
        public float TextSize { get; private set; } = 14f;
        public Android.Util.ComplexUnitType TextSizeUnit { get; private set; }

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            TextSizeUnit = unit;
            TextSize = size;
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        protected virtual void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
            => TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, lengthBefore, lengthAfter));

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The keyboard's action key (stand-in entry for the host: pass ImeOptions, or Done/Next).
        /// Handlers of EditorAction get it first (Handled is true unless they clear it); otherwise
        /// Next moves the focus to the next text field and Done clears the focus, as Android does.
        /// </summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            var handler = EditorAction;
            if (handler != null)
            {
                var args = new EditorActionEventArgs(true, actionCode, null);
                handler(this, args);
                if (args.Handled) return;
            }
            if (actionCode == ImeAction.Next)
                NextTextField()?.RequestFocus();
            else if (actionCode == ImeAction.Done)
                ClearFocus();
        }

        private View NextTextField()
        {
            // The stub searches only EditText views for the next field, in tree order, checking
            // each one's own Visibility and Enabled. Android's forward focus search can also land
            // on other focusable views, such as buttons.
            var all = RootView.SelfAndDescendants().OfType<EditText>().ToList();
            var at = all.IndexOf(this as EditText);
            for (int i = at + 1; i < all.Count; i++)
                if (all[i].Visibility == ViewStates.Visible && all[i].Enabled) return all[i];
            return null;
        }

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            var text = AndroidStub.Xml.Text(el, "text");
            if (text != null) _text = text;
            Hint = AndroidStub.Xml.Text(el, "hint");
            var ime = AndroidStub.Xml.Attr(el, "imeOptions");
            if (ime != null)
            {
                foreach (var part in ime.Split('|'))
                {
                    switch (part.Trim())
                    {
                        case "actionNext": ImeOptions = ImeAction.Next; break;
                        case "actionDone": ImeOptions = ImeAction.Done; break;
                        case "actionGo": ImeOptions = ImeAction.Go; break;
                        case "actionSearch": ImeOptions = ImeAction.Search; break;
                        case "actionSend": ImeOptions = ImeAction.Send; break;
                    }
                }
            }
            var inputType = AndroidStub.Xml.Attr(el, "inputType");
            if (inputType != null)
            {
                // Any value containing "assword" becomes a text-class password, so numberPassword
                // gives ClassText in this stub where Android uses the number class. Values that
                // are neither password nor number kinds leave the default ClassText.
                if (inputType.Contains("assword")) InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                else if (inputType.StartsWith("number")) InputType = InputTypes.ClassNumber;
            }
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new ArgumentOutOfRangeException(nameof(index), $"setSpan ({index} ... {index}) ends beyond length {Text.Length}");
            SelectionStart = index;
        }

        protected override void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter)
        {
            SelectionStart = Math.Min(SelectionStart, text.Length);
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context) { }

        /// <summary>Setting a different value raises CheckedChange; setting the same value raises nothing.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the state, then calls the click handlers (as Android's performClick).</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            _checked = AndroidStub.Xml.Bool(el, "checked", false);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>The drawable resource shown (0 = none).</summary>
        public int ImageResourceId { get; private set; }

        public void SetImageResource(int resId) => ImageResourceId = resId;

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            ImageResourceId = AndroidStub.Xml.Ref(el, "src", "drawable");
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal override void OnInflate(XElement el, LayoutInflater inflater)
        {
            base.OnInflate(el, inflater);
            if (AndroidStub.Xml.Attr(el, "orientation") == "vertical") Orientation = Orientation.Vertical;
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter() { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>Calls the ItemClick handlers; false if there are none.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null) return false;
            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>
    /// Setting Adapter creates one row per item through the adapter's GetView; rows of the previous
    /// adapter are handed back as convertView (recycling). The rows are the list's children.
    /// </summary>
    public class ListView : AdapterView
    {
        private IListAdapter _adapter;

        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                LayoutRows();
            }
        }

        private void LayoutRows()
        {
            // As Android's setAdapter clears the recycled rows, a new adapter gets no convertView.
            RemoveAllViews();
            if (_adapter == null) return;
            // Every position gets its row at once, each time Adapter is set. Android's ListView
            // builds only the rows on screen, adds more as the list scrolls, and rebuilds rows
            // when the adapter's data changes, which this stub does not track.
            for (int position = 0; position < _adapter.Count; position++)
            {
                var row = _adapter.GetView(position, null, this)
                    ?? throw new InvalidOperationException("Adapter.GetView returned null");
                if (row.Parent != null) ((ViewGroup)row.Parent).RemoveView(row);
                AddView(row);
            }
        }

        /// <summary>Stand-in entry for the host: a tap on the row at position.</summary>
        public bool PerformItemClick(int position)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count)
                throw new ArgumentOutOfRangeException(nameof(position));
            // GetChildAt(position) finds the tapped row because every row is a child, in position
            // order. On Android the children are only the visible rows, indexed from the first one
            // shown.
            return PerformItemClick(GetChildAt(position), position, _adapter.GetItemId(position));
        }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }
        public string Text { get; }
        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

        /// <summary>Records the text in AndroidStub.Device.Toasts.</summary>
        public void Show()
        {
            lock (AndroidStub.Device.Toasts) AndroidStub.Device.Toasts.Add(Text);
        }
    }
}
