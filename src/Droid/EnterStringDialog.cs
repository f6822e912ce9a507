/*
 * Shows a modal dialog with a description and an edit box prefilled with a value. On OK it reports
 * the trimmed text through OnAcceptValue; cancel closes the dialog without any event. NewInstance
 * stores both strings in Arguments so a recreated fragment restores them. The layout is built in
 * OnCreateDialog, and the buttons are wired once per dialog in OnStart.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using BraraNo.Shared;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;

namespace BraraNo.Droid
{
    public class EnterStringDialog : DialogFragment
    {
        private AlertDialog globDialog;
        private AlertDialog wiredDialog;

	    private EditText input;

	    /// <summary>
	    /// Both start empty and are filled by the two-argument constructor or, after recreation,
	    /// from Arguments.
	    /// </summary>
	    String description = "";
	    String value = "";

        public event OnAcceptValueEvent OnAcceptValue;
 
        public delegate void OnAcceptValueEvent(string value);

        // The system recreates the fragment through this constructor and hands the Arguments back.
        public EnterStringDialog()
        {
        }

        public EnterStringDialog(string value, string description)
        {
	        this.description = description;
	        this.value = value;
            // Arguments keep both strings when the system recreates the fragment through the
            // parameterless constructor.
            Arguments = new Bundle();
            Arguments.PutString("description", description);
            Arguments.PutString("value", value);
        }

        public static EnterStringDialog NewInstance(string value, string description)
        {
            EnterStringDialog frag = new EnterStringDialog(value, description);
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Only the two buttons close the dialog; back and outside touches do not.
            Cancelable = false;
            // Values from Arguments win, and the fields are the fallback when Arguments is
            // missing.
            description = Arguments?.GetString("description") ?? description;
            value = Arguments?.GetString("value") ?? value;
	       
            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            LinearLayout layout = new LinearLayout(Activity);
	        layout.Orientation = Orientation.Vertical;
	        layout.SetPadding(16, 8, 8, 16);
	        layout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

			TextView descriptionText = new TextView(Activity);
			descriptionText.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
	        descriptionText.Text = description;
	        descriptionText.SetPadding(20, 20, 20, 20);
			descriptionText.SetTextSize(Android.Util.ComplexUnitType.Dip, 25);
	        
	        input = new EditText(Activity);
	        // No input type is set, so the box takes plain text with the given value already
	        // filled in.
	        input.Text = value;
	        
	        layout.AddView(descriptionText);
	        layout.AddView(input);

	        alert.SetView(layout);
	        
            // Add action buttons
            alert.SetPositiveButton("OK", ((EventHandler<DialogClickEventArgs>)null));
            alert.SetNegativeButton("Abbrechen", (EventHandler<DialogClickEventArgs>)null);
	        globDialog = alert.Create();

            globDialog.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

			return globDialog;
        }

        public override void OnStart()
        {
            base.OnStart();

            // OnStart runs again whenever the app comes back; the buttons keep their handlers.
            if (wiredDialog == globDialog)
                return;
            wiredDialog = globDialog;

            var negativeButton = globDialog.GetButton((int)DialogButtonType.Negative);
	        var positiveButton = globDialog.GetButton((int)DialogButtonType.Positive);

	        // Attaching Click replaces the button's built-in listener, so closing happens only
	        // through the Dismiss calls here.
	        positiveButton.Click += (s, ev) =>
	        {
		        // The text is trimmed: "  abc " is reported as "abc". An empty box still raises
		        // the event, with "".
		        if (OnAcceptValue != null)
			        OnAcceptValue(input.Text.Trim());

		        globDialog.Dismiss();
	        };

			// Cancel raises no event, so listeners only ever hear about accepted values.
			negativeButton.Click += (s, ev) => {
                globDialog.Dismiss();
            };
        }
    }

}
