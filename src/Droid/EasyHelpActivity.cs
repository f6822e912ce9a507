/*
 * Shows a web page in a WebView under a toolbar. Callers may pass URL_TO_LOAD and TITLE extras;
 * blank or missing values leave the built-in defaults in place. Any exception during setup is
 * reported as a long toast rather than ending the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using BraraNo.Shared;

namespace BraraNo.Droid
{
    [Activity(Label = "EASY Hilfe", Theme = "@style/BraraNoThemeDesign", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class EasyHelpActivity : AppCompatActivity
    {
        #region UI Controls
        WebView webViewUrl;
        #endregion

        #region Members
        /// <summary>
        /// Default page used when no URL extra is supplied.
        /// </summary>
        string _urlToLoad = "http://kb.vendor.example/app";
        string _title = "EASY Hilfe";
        #endregion

        #region Constants
        /// <summary>
        /// Intent extra keys a caller can set. ChooseCloudMaticType opens this screen without them,
        /// so it shows the defaults.
        /// </summary>
        public const string URL_TO_LOAD = "URL_TO_LOAD";
        public const string TITLE = "TITLE";
        #endregion
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.webViewLayout);


                // The IsNullOrWhiteSpace test keeps the default when the converted extra is null,
                // empty or only whitespace. The same rule applies to the title below.
                string urlToLoad = EasyConvert.ToString(Intent.GetStringExtra(URL_TO_LOAD));
                if (!String.IsNullOrWhiteSpace(urlToLoad))
                {
                    _urlToLoad = urlToLoad;
                }

                string title = EasyConvert.ToString(Intent.GetStringExtra(TITLE));
                if (!String.IsNullOrWhiteSpace(title))
                {
                    _title = title;
                }


                // Installs the toolbar as the action bar with an up button, which
                // OnOptionsItemSelected handles.
                setupDefaultSettings();

                webViewUrl = webViewUrl ?? FindViewById<WebView>(Resource.Id.webViewUrl);
                // JavaScript and DOM storage are enabled so script-driven pages can run. Zoom
                // support is declared while the built-in zoom controls stay off.
                webViewUrl.Settings.JavaScriptEnabled = true;
                webViewUrl.Settings.DomStorageEnabled = true;
                webViewUrl.Settings.LoadWithOverviewMode = false;
                webViewUrl.Settings.UseWideViewPort = false;
                webViewUrl.Settings.BuiltInZoomControls = false;
                webViewUrl.Settings.SetSupportZoom(true);
                webViewUrl.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                webViewUrl.ScrollbarFadingEnabled = false;
                webViewUrl.Settings.AllowFileAccess = true;
                // A plain WebViewClient keeps link navigation inside this WebView instead of
                // handing it to an external browser. The WebChromeClient supplies browser-level
                // callbacks such as JavaScript dialogs.
                webViewUrl.SetWebViewClient(new WebViewClient());
                webViewUrl.SetWebChromeClient(new WebChromeClient());
                // Create your application here
                loadControls();

                Title = _title;

                webViewUrl.LoadUrl(_urlToLoad);
            }
            catch (Exception e)
            {
                // OnCreate already runs on the UI thread, so the toast is shown right away.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                });
            }
        }

        void loadControls()
        {
        }

        void setupDefaultSettings()
        {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar);

        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar up button closes the page with the shorter fade used by the other
                // screens.
                case Android.Resource.Id.Home:
                    Finish();
                    OverridePendingTransition(Resource.Animation.fadeinfaster, Resource.Animation.fadeoutfaster);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
