/*
 * Asks for a password in a modal dialog and returns it as a string. EnterPasswordView.Current
 * lazily creates one shared instance. Its ShowAsync shows an EnterPasswordDialog fragment on the
 * main thread, subscribes to the fragment's entered and cancelled events and awaits a per-call
 * completion source. The fragment builds its layout in OnCreateDialog and wires its buttons in
 * OnStart. The dialog stays open until a password of at least four characters is entered or the
 * user cancels.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using BraraNo.Shared;

namespace BraraNo.Droid
{
	public class EnterPasswordView
	{
	    static EnterPasswordView instance;
         
	    private EnterPasswordView()
	    {
	            
	    }
        public static EnterPasswordView Current {
	        get {
	            // The instance is created on the first read and reused by every later read.
	            var localInstance = instance ?? new EnterPasswordView();
	            instance = localInstance;
	            return localInstance;
	        }
	    }

		public async Task<string> ShowAsync(string message = "Bitte geben Sie Ihr Passwort ein")
        {
		    return await Task.Run(async () => 
		    {
		    
		        // Stays empty when the user cancels, so callers get "" for a cancel.
		        var password = "";
            
		        // Each call answers through its own source, so a second dialog does not take over the first.
		        var loginDataEnteredSourceTask = new TaskCompletionSource<Boolean>();

		        await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
		        {
		            EnterPasswordDialog enterPasswordDialog = EnterPasswordDialog.NewInstance(message);
                    enterPasswordDialog.Show(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FragmentManager, "EnterPasswordDialog");
            
                    // Show commits the fragment later, so the fragment's own button wiring in
                    // OnStart comes after these handlers are attached.
                    enterPasswordDialog.OnCredentialsEntered += delegate(EnterPasswordDialog.LoginCredentials loginCredentials)
                    {
                        password = loginCredentials.Password;
                        loginDataEnteredSourceTask.SetResult(true);
                    };
            
                    enterPasswordDialog.OnCancled += delegate
                    {
                        loginDataEnteredSourceTask.SetResult(false);
                    };

                    return true;
                });
            
                // The bool only signals that the user answered; the password variable carries the
                // result.
                await loginDataEnteredSourceTask.Task;
			    return password;
		    });
        }
	}
    public class EnterPasswordDialog : DialogFragment
    {
        public class LoginCredentials
        {
            public string Password { get; set; }
        }

        /// <summary>
        /// globDialog is the dialog from the latest OnCreateDialog. wiredDialog is the one whose
        /// buttons already have handlers, and comparing the two in OnStart avoids attaching
        /// handlers twice.
        /// </summary>
        private AlertDialog globDialog;
        private AlertDialog wiredDialog;
	    private EditText txtPassword;

        public event OnCredentialsEnteredEvent OnCredentialsEntered;
        public event OnCancledEvent OnCancled; 

        String topDescription;

        
	    // The system recreates the fragment through this constructor and hands the Arguments back.
	    public EnterPasswordDialog()
	    {
            
	    }

        public static EnterPasswordDialog NewInstance(string topDescription = "Bitte geben Sie die Login-Daten ein")
        {
            EnterPasswordDialog frag = new EnterPasswordDialog();
	        frag.topDescription = topDescription;
	        frag.Arguments = new Bundle();
	        // Keeping the text in Arguments lets a fragment recreated by the system show it,
	        // because the field would be empty then.
	        frag.Arguments.PutString("topDescription", topDescription);
	        return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Back presses and outside touches cannot close the dialog; only the two buttons do.
            Cancelable = false;
            // The argument value wins, and the field is the fallback when Arguments is missing.
            topDescription = Arguments?.GetString("topDescription") ?? topDescription;

            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(Activity);

            LinearLayout topLayout = new LinearLayout(Activity);
            topLayout.Orientation = Orientation.Vertical;
            topLayout.SetPadding(16, 8, 8, 16);
            topLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            TextView topTextView = new TextView(Activity);
            topTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
	        topTextView.Text = topDescription;
	        topTextView.SetPadding(20, 20, 20, 20);
	        topTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, 25);

            TextView textViewPassword = new TextView(Activity);
	        textViewPassword.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
	        textViewPassword.SetPadding(10, 10, 20, 0);
	        textViewPassword.Text = "Passwort";

	        txtPassword = new EditText(Activity);
	        // The password variation masks the typed characters.
	        txtPassword.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;

			topLayout.AddView(topTextView);
	        topLayout.AddView(textViewPassword);
	        topLayout.AddView(txtPassword);
			dialogBuilder.SetView(topLayout);
            
            // Add action buttons
            dialogBuilder.SetPositiveButton("OK", ((EventHandler<DialogClickEventArgs>)null));
            dialogBuilder.SetNegativeButton("Abbrechen", (EventHandler<DialogClickEventArgs>)null);
            globDialog = dialogBuilder.Create();

			// The soft keyboard does not open when the dialog appears.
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

            // Attaching Click replaces the button's built-in listener, so the dialog no longer
            // closes by itself. It closes only through the Dismiss calls below, which is what
            // keeps it open after a short password.
            positiveButton.Click += (s, ev) =>
            {
                var loginCredentials = new LoginCredentials() { Password = txtPassword.Text };
	            // A password needs at least four characters. For example, "abc" shows the toast
	            // and keeps the dialog open, while "abcd" is accepted.
	            if (!String.IsNullOrEmpty(loginCredentials.Password) && loginCredentials.Password.Length > 3)
                {
                    if (OnCredentialsEntered != null)
                        OnCredentialsEntered(loginCredentials);

                    globDialog.Dismiss();
                }
                else
                {
	                Toast.MakeText(Activity, "Bitte ein gültiges Passwort eingeben", ToastLength.Short).Show();
	            }
            };

            // Raising OnCancled lets an awaiting ShowAsync finish with an empty password.
            negativeButton.Click += (s, ev) => {
                if(OnCancled != null)
                    OnCancled();

                globDialog.Dismiss();
            };
        }

        public delegate void OnCredentialsEnteredEvent(LoginCredentials loginCredentials);
        public delegate void OnCancledEvent();
    }

}
