using Android.Content;
using Android.Widget;
using System;

namespace BraraNo.Droid
{
    public partial class PushLoginActivity
    {
        /// <summary>
        /// The label shows "API-KEY: &lt;tag&gt;" while push is on and the device has a tag, else
        /// "-". Tapping a key offers to share it, because the smart-home scripts need it to send
        /// messages to this device.
        /// </summary>
        void LabelUniqueTag_Click(object sender, EventArgs e)
        {
            const string prefix = "API-KEY: ";
            var text = _lblUniqueTag.Text;

            if (string.IsNullOrEmpty(text) || !text.StartsWith(prefix, StringComparison.Ordinal))
            {
                Toast.MakeText(this, "Noch kein API-KEY vorhanden. Bitte zuerst am Push-Server registrieren.", ToastLength.Long).Show();
                return;
            }

            var shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType("text/plain");
            shareIntent.PutExtra(Intent.ExtraText, text.Substring(prefix.Length));
            StartActivity(Intent.CreateChooser(shareIntent, "API-KEY teilen"));
        }
    }
}
