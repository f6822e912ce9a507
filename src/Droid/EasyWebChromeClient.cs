/*
 * Lets pages in the smart-home WebView open a file picker. The callback is stored on the activity,
 * a system chooser for any openable file starts with the shared request code, and the activity's
 * OnActivityResult later answers the callback.
 */
using Android.Content;
using Android.Webkit;

namespace BraraNo.Droid
{
    public class EasyWebChromeClient : WebChromeClient
    {
        CloudMaticSmartHomeActivity activity;
        public EasyWebChromeClient(CloudMaticSmartHomeActivity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Returns false to decline the request when there is no activity or AccessGranted is
        /// false.
        /// </summary>
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            if(activity == null)
            {
                return false;
            }
            if (!CloudMaticSmartHomeActivity.AccessGranted)
            {
                return false;
            }

            activity.UploadMessage = filePathCallback;
            var photoPickerIntent = new Intent(Intent.ActionGetContent);
            photoPickerIntent.AddCategory(Intent.CategoryOpenable);
            photoPickerIntent.SetType("*/*");
            activity.StartActivityForResult(Intent.CreateChooser(photoPickerIntent, "Bild wählen"), CloudMaticSmartHomeActivity.FILECHOOSER_RESULTCODE);
            return true;
        }
    }
}
