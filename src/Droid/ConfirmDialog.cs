/*
 * Shows a yes/no Android alert and turns the user's choice into an awaitable bool. Current lazily
 * creates one shared instance. ShowAsync builds and shows the dialog on the main thread through
 * EasyCrossHelper, then waits on a per-call completion source. The OK button sets that source to
 * true; the cancel button or a cancel of the dialog sets it to false.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BraraNo.Shared;

namespace BraraNo.Droid
{
	public class ConfirmDialog
	{
	    static ConfirmDialog instance;

	    private ConfirmDialog()
	    {
	            
	    }
        public static ConfirmDialog Current {
	        get
	        {
	            // The instance is created on the first read and reused by every later read.
	            var localInstance = instance ?? new ConfirmDialog();
	            instance = localInstance;
	            return localInstance;
	        }
	    }

        public async Task<bool> ShowAsync(string message = "Bitte bestätigen Sie", string okButtonText = "Ok", string cancelButtonText = "Abbrechen")
        {
		    return await Task.Run(async () => 
		    {
		        // Each call answers through its own source, so a second dialog does not take over the first.
		        var dialogCompletionSourceTask = new TaskCompletionSource<bool>();

		        await EasyCrossHelper.BeginInvokeOnMainThreadAsync(delegate
		        {
			        AlertDialog.Builder builder = new AlertDialog.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
			        builder.SetMessage(message);
			        builder.SetPositiveButton(okButtonText, delegate(object s, DialogClickEventArgs e)
			        {
				        dialogCompletionSourceTask.SetResult(true);
			        });

			        // A null, empty or whitespace cancel text leaves out the cancel button, so
			        // only OK or cancelling the dialog can answer.
			        if (!String.IsNullOrWhiteSpace(cancelButtonText))
			        {
				        builder.SetNegativeButton(cancelButtonText, delegate(object s, DialogClickEventArgs e)
				        {
					        dialogCompletionSourceTask.SetResult(false);
				        });
			        }

			        AlertDialog dialog = builder.Create();
			        // Back or a touch outside cancels the dialog: that answers as the cancel button.
			        dialog.CancelEvent += delegate { dialogCompletionSourceTask.TrySetResult(false); };
			        dialog.Show();

			        // This true is not the user's answer; the answer arrives through the
			        // completion source awaited below.
			        return true;
		        });

                // The wait happens inside the Task.Run body, so the main thread stays free to show
                // the dialog and handle its clicks.
                var result = await dialogCompletionSourceTask.Task;
                return result;
		    });
        }
	}
}
