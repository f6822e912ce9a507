// Stand-in for the Android platform: Android.App.Dialog / AlertDialog (+Builder). Every shown dialog
// is recorded in AndroidStub.Device.Dialogs; the host answers it with PerformButton.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        Window window;
        bool cancelable = true;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public Window Window => window ??= new Window(Context);

        // ----- stand-in record members -----
        public string TitleText { get; protected set; }
        public virtual string MessageText { get; protected set; }
        /// <summary>The content: the view set with SetView.</summary>
        public View ContentView { get; protected set; }
        public virtual IReadOnlyList<(int Which, string Text)> ButtonTexts => Array.Empty<(int, string)>();
        public bool IsShowing { get; private set; }

        /// <summary>The fragment that shows this dialog, if any.</summary>
        public DialogFragment OwnerFragment { get; internal set; }

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetTitle(string title) => TitleText = title;
        public void SetCancelable(bool flag) => cancelable = flag;

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            lock (Device.Dialogs) Device.Dialogs.Add(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Device.Dialogs) Device.Dialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            OwnerFragment?.OnDialogDismissed();
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>Back while the dialog shows: cancels it when cancelable.</summary>
        public virtual void OnBackPressed()
        {
            if (cancelable) Cancel();
        }

        /// <summary>Stand-in: taps the button (DialogButtonType value).</summary>
        public virtual void PerformButton(int which) =>
            throw new InvalidOperationException("The dialog has no button " + which);

        public override string ToString()
        {
            var parts = new List<string>();
            if (TitleText != null) parts.Add("\"" + TitleText + "\"");
            if (MessageText != null) parts.Add(MessageText);
            parts.AddRange(ButtonTexts.Select(b => "[" + b.Which + ":" + b.Text + "]"));
            return string.Join(" ", parts);
        }
    }

    public class AlertDialog : Dialog
    {
        sealed class ButtonEntry
        {
            public string Text;
            public EventHandler<DialogClickEventArgs> Handler;
            public Button View;
        }

        readonly SortedDictionary<int, ButtonEntry> buttons = new SortedDictionary<int, ButtonEntry>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        protected AlertDialog(Context context) : base(context) { }

        public override IReadOnlyList<(int Which, string Text)> ButtonTexts
        {
            get { lock (buttons) return buttons.Select(b => (b.Key, b.Value.Text)).ToList(); }
        }

        public void SetMessage(string message) => MessageText = message;
        public void SetView(View view) => ContentView = view;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            lock (buttons)
            {
                if (!buttons.TryGetValue(whichButton, out var entry)) buttons[whichButton] = entry = new ButtonEntry();
                entry.Text = text;
                entry.Handler = handler;
                if (entry.View != null) entry.View.Text = text;
            }
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Neutral, text, handler);

        public override void Show()
        {
            base.Show();
            lock (buttons)
                foreach (var entry in buttons.Values)
                    if (entry.View == null) entry.View = new Button(Context) { Text = entry.Text };
        }

        /// <summary>The button view, null while not shown (as Android).</summary>
        public Button GetButton(int whichButton)
        {
            // Gives null after a dismiss and for a button that was never set; Android keeps
            // returning the created dialog's buttons after it has been shown, with unset ones
            // hidden.
            lock (buttons) return IsShowing && buttons.TryGetValue(whichButton, out var entry) ? entry.View : null;
        }

        /// <summary>
        /// As Android: a click listener the app set on the button replaces the default one; otherwise
        /// the handler runs and the dialog is dismissed.
        /// </summary>
        public override void PerformButton(int which)
        {
            ButtonEntry entry;
            lock (buttons)
                if (!buttons.TryGetValue(which, out entry)) throw new InvalidOperationException("The dialog has no button " + which);
            if (entry.View != null && entry.View.PerformClick()) return;
            entry.Handler?.Invoke(this, new DialogClickEventArgs(which));
            // The dismiss runs at once after the handler; Android posts it to the dialog's
            // handler, so it happens after the click returns.
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string message;
            View view;
            readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { this.context = context; }

            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(DialogButtonType.Positive, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(DialogButtonType.Negative, text, handler);

            Builder Add(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.Which == (int)which);
                buttons.Add(((int)which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                dialog.SetMessage(message);
                if (view != null) dialog.SetView(view);
                foreach (var b in buttons) dialog.SetButton(b.Which, b.Text, b.Handler);
                return dialog;
            }
        }
    }
}
