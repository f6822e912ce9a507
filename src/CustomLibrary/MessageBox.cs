/*
 * Wraps one Android AlertDialog, built in the constructor, whose up to three buttons raise the OK,
 * No and Cancel events. Callers subscribe to those events and then call Show, which can replace
 * the title and message before displaying the same dialog again.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace CustomLibrary
{
    public class MessageBox
    {
        Android.App.AlertDialog.Builder builder;
        Android.App.AlertDialog alertDialog;
        Android.Content.Context context;

        public delegate void ClickedOkEventHandler();
        public event ClickedOkEventHandler OnOkClicked;

        public delegate void ClickedNoEventHandler();
        public event ClickedNoEventHandler OnNoClicked;

        public delegate void ClickedCancelEventHandler();
        public event ClickedCancelEventHandler OnCancelClicked;

        public MessageBox(Context Context,
            string Title,
            string Message,
            string ButtonOKText,
            string ButtonNoText = "",
            string ButtonCancelText = ""
            )
        {
            context = Context;
            builder = new Android.App.AlertDialog.Builder(Context);
            // The builder only creates the dialog; title, message and buttons are then set on the
            // dialog itself.
            alertDialog = builder.Create();

            alertDialog.SetTitle(Title);
            alertDialog.SetMessage(Message);

            // An empty label leaves that button off, so passing "" even for the OK text gives a
            // dialog without that button.
            if (ButtonOKText != string.Empty)
            {
                alertDialog.SetButton(ButtonOKText, (s, ev) =>
                {
                    // Subscribers are read at click time, so handlers added after construction but
                    // before the click still run.
                    if (OnOkClicked != null)
                    {
                        OnOkClicked();
                    }
                });
            }

            if (ButtonNoText != string.Empty)
            {
                // The second slot is Android's negative button.
                alertDialog.SetButton2(ButtonNoText, (s, ev) =>
                {
                    if (OnNoClicked != null)
                    {
                        OnNoClicked();
                    }
                });
            }

            if (ButtonCancelText != string.Empty)
            {
                // The third slot is Android's neutral button.
                alertDialog.SetButton3(ButtonCancelText, (s, ev) =>
                {
                    if (OnCancelClicked != null)
                    {
                        OnCancelClicked();
                    }
                });
            }
        }

        public void Show(string Title = "", string Message = "")
        {
            if (alertDialog != null)
            {
                // An empty argument keeps the earlier text: Show("Error") changes only the title,
                // and Show() reuses both.
                if (Title != "")
                {
                    alertDialog.SetTitle(Title);
                }

                if (Message != "")
                {
                    alertDialog.SetMessage(Message);
                }

                alertDialog.Show();
            }
        }
    }
}
