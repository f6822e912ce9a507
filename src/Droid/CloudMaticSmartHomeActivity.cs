/*
 * Hosts the smart-home web interface in a WebView, with a toolbar, a navigation drawer and a
 * floating button that toggles full screen. OnCreate builds the controls and drawer handlers and
 * records smart-home use in the settings. OnResume reads the active configuration and, when it
 * changed, picks a URL (a shortcut URL wins over the configuration) and passes it to loadUrl,
 * which only navigates when one of its refresh flags is set. The WebView client's events drive the
 * toolbar progress bar, the refresh item and the help, homepage and inventory actions. Drawer
 * items open other activities or manage launcher shortcuts, and file chooser results return
 * through OnActivityResult to the callback the chrome client stored in UploadMessage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;

using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;

using Google.Android.Material.Navigation;

using Java.IO;
using ModernHttpClient;
using Clans.Fab;
using Plugin.Permissions;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Plugin.CurrentActivity;
using Android.Net;
using System.Linq;
using Boolean = System.Boolean;
using Environment = Android.OS.Environment;
using Exception = System.Exception;
using Permission = Plugin.Permissions.Abstractions.Permission;
using ProgressBar = Android.Widget.ProgressBar;
using String = System.String;
using Uri = Android.Net.Uri;
using BraraNo.Shared;

namespace BraraNo.Droid
{
    /// <summary>
    /// Orientation and ScreenSize changes are declared as handled, so rotating the device does not
    /// recreate the activity and the WebView keeps its loaded page.
    /// </summary>
    [Activity(Label = "", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, Theme = "@style/BraraNoThemeDesign")]
    public class CloudMaticSmartHomeActivity : AndroidX.AppCompat.App.AppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        private NavigationView _navigationView;
        private DrawerLayout _drawerLayout;
        private WebView _webViewUrl;
        private ProgressBar _toolbarProgress;
        private IMenu _menu;
        /// <summary>
        /// Set in OnCreate so the first loadUrl call always navigates; loadUrl clears it.
        /// </summary>
        private bool _firstLoad;
        /// <summary>
        /// True between the client's page-started and page-ended events; while true, the refresh
        /// menu item ignores taps.
        /// </summary>
        private bool _isWebViewLoading;
        /// <summary>
        /// One of the flags loadUrl checks before navigating; here it is only reset to false,
        /// inside loadUrl.
        /// </summary>
        private bool _wholeUiReload;
        
        /// <summary>
        /// Created lazily by redrawFab, so its click handler is attached only once however often
        /// redrawFab runs.
        /// </summary>
        private FloatingActionButton _fab;
        /// <summary>
        /// OnResume sets this from the launching intent; it stays empty unless the extra is an
        /// absolute http or https URL. When set, it takes precedence over the configuration's URL.
        /// </summary>
        private string _urlFromShortcut = "";

        /// <summary>
        /// Request code shared with EasyWebChromeClient when it starts the file chooser;
        /// OnActivityResult matches on it.
        /// </summary>
        public static int FILECHOOSER_RESULTCODE = 1;
        /// <summary>
        /// EasyWebChromeClient refuses to open a file chooser while this is false; static, so it
        /// applies to every instance.
        /// </summary>
        public static volatile bool AccessGranted = false;
        /// <summary>
        /// Set by the chrome client when a page asks for a file; OnActivityResult answers it once
        /// and then clears it.
        /// </summary>
        public IValueCallback UploadMessage;
        /// <summary>
        /// Starts true, so it also forces the first loadUrl; the header logo's developer toggle
        /// sets it again to force a reload.
        /// </summary>
        private bool _changedToDeveloper = true;
        /// <summary>
        /// Request code for the launcher shortcut permission, matched in
        /// OnRequestPermissionsResult.
        /// </summary>
        private int REQUEST_INSTALL_SHORTCUT = 3232323;

        /// <summary>
        /// Active configuration, loaded in OnResume. It stays null until then, which the refresh
        /// item and openMainSettings check for.
        /// </summary>
        public SmartHomeConfiguration SmartHomeConfiguration;

        /// <summary>
        /// The order matters: OnLoadControls must find the drawer and navigation view before
        /// OnSetupDefaultSettings uses them. _firstLoad is set so the next loadUrl navigates
        /// whatever the stored refresh flag says.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {            
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_smart_home);

            Title = "EASY App";

            OnLoadControls();
            OnSetupDefaultSettings();
            OnWireUpEvents();
                        
            _firstLoad = true;

            var settings = SettingsRepository.Get();

            settings.TypeOfUse = 1; //Smarthome

            SettingsRepository.Save(settings);

            // AdjustPan pans the window rather than resizing it when the soft keyboard opens, so
            // the page keeps its size.
            Window.SetSoftInputMode(SoftInput.AdjustPan);

            // Lets pages loaded in the WebView store cookies.
            CookieManager.Instance.SetAcceptCookie(true);
        }        
        
        /// <summary>
        /// The null check means a repeat call neither replaces the WebView client nor adds its
        /// event handlers twice. The drawer and navigation view are looked up on every call.
        /// </summary>
        private void OnLoadControls()
        {
            _toolbarProgress = _toolbarProgress ?? FindViewById<ProgressBar>(Resource.Id.toolbar_progress);
                        
            if (_webViewUrl == null) {
                _webViewUrl = FindViewById<WebView>(Resource.Id.webview);
                _webViewUrl.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                _webViewUrl.Settings.EnableSmoothTransition();
                _webViewUrl.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                _webViewUrl.Settings.JavaScriptEnabled = true;
                _webViewUrl.Settings.DomStorageEnabled = true;
                _webViewUrl.Settings.LoadWithOverviewMode = false;
                _webViewUrl.Settings.UseWideViewPort = false;
                _webViewUrl.Settings.BuiltInZoomControls = false;
                _webViewUrl.Settings.SetSupportZoom(false);
                _webViewUrl.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
                _webViewUrl.ScrollbarFadingEnabled = false;
                _webViewUrl.Settings.AllowFileAccess = true;
                
                // Only set above API level 19; compatibility mode lets a secure page load some
                // insecure resources.
                if ((int)Build.VERSION.SdkInt > 19)
                {
                    _webViewUrl.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                }

                // This runs from OnCreate, before OnResume assigns _urlFromShortcut, so the client
                // receives the field's initial empty value.
                var client = new EasyWebViewClient(_urlFromShortcut, this);

                var webChromeClient = new EasyWebChromeClient(this);

                _webViewUrl.SetWebViewClient(client);
                _webViewUrl.SetWebChromeClient(webChromeClient);
                                
                // While a page loads, the progress bar shows and refresh is hidden. _menu is null
                // until OnCreateOptionsMenu runs, so both handlers skip the menu then.
                client.OnEasyPageStartedEvent += () => {
                    _toolbarProgress.Visibility = ViewStates.Visible;
                    _isWebViewLoading = true;
                    if (_menu != null) {
                        _menu.FindItem(Resource.Id.menu_refresh).SetVisible(false);
                    }
                };

                client.OnEasyPageEndedEvent += () => {
                    _toolbarProgress.Visibility = ViewStates.Invisible;
                    if (_menu != null) {
                        _menu.FindItem(Resource.Id.menu_refresh).SetVisible(true);
                    }

                    _isWebViewLoading = false;
                };

                // PDF links open in EasyHelpActivity through a web document viewer, with the PDF
                // address escaped and passed as the viewer's url query parameter.
                client.OnOpenPdfTriggered += (url) => {
                    var intent = new Intent(this, typeof(EasyHelpActivity));
                    intent.PutExtra(EasyHelpActivity.TITLE, "EASY Hilfe");
                    intent.PutExtra(EasyHelpActivity.URL_TO_LOAD, "https://docs.google.com/viewerng/viewer?url=" + System.Uri.EscapeDataString(url));
                    StartActivity(intent);
                    OverridePendingTransition(BraraNo.Droid.Resource.Animation.open_next, BraraNo.Droid.Resource.Animation.open_main);
                };

                client.OnOpenHomepage += (url) => {
                    var intent = new Intent(this, typeof(EasyHelpActivity));
                    intent.PutExtra(EasyHelpActivity.TITLE, "EASY");
                    // A null URL is passed on as an empty string.
                    intent.PutExtra(EasyHelpActivity.URL_TO_LOAD, url ?? "");
                    StartActivity(intent);
                    OverridePendingTransition(BraraNo.Droid.Resource.Animation.open_next, BraraNo.Droid.Resource.Animation.open_main);
                };

                // Checks the storage permission and requests it if needed, showing an explanation
                // first when Android says one should be shown. It then downloads the text at url
                // to inventory.csv in the external storage root and opens that file with an app
                // that handles text. Any exception is caught and ignored.
                client.OnOpenInventory += async (url) => {                    
                    try {
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                        if (status != PermissionStatus.Granted) {
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage)) {
                                await UserDialogs.Instance.AlertAsync("Für das herunterladen von der Inventarliste wird der Zugriff auf den Speicher benötigt.", "Berechtigung wird benötigt", "OK");
                            }

                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                            // The request result replaces status, so the checks below see the
                            // user's answer.
                            status = results[Permission.Storage];
                        }

                        if (status == PermissionStatus.Granted) {
                            var externalStoragePath = Environment.ExternalStorageDirectory.Path;
                            var inventoryFilePath = System.IO.Path.Combine(externalStoragePath, "inventory.csv");

                            using var httpClient = new HttpClient(new NativeMessageHandler());
                            var source = await httpClient.GetStringAsync(url);
                            // WriteAllText replaces any earlier inventory.csv at the same path.
                            System.IO.File.WriteAllText(inventoryFilePath, source, System.Text.Encoding.UTF8);

                            var intent = new Intent();
                            intent.SetAction(Intent.ActionView);
                            intent.SetDataAndType(Uri.FromFile(new Java.IO.File(inventoryFilePath)), "text/*");
                            StartActivity(intent);
                        } else if (status != PermissionStatus.Unknown) {                            
                            await UserDialogs.Instance.AlertAsync("Die Berechtigung für den Zugriff wurde nicht erlaubt, bitte versuche es erneut.", "Berechtigung");
                        }
                    } catch (Exception) {                        
                    }
                };
                
            }

            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _navigationView = FindViewById<NavigationView>(Resource.Id.nv_navigationview);
        }

        /// <summary>
        /// OnStop always leaves full screen, so this reapplies the stored choice each time the
        /// activity becomes visible. It also refreshes the button icon and checks the first drawer
        /// item again.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            setFullScreen(SettingsRepository.Get().SmartHomeFullScreen);

            redrawFab();
            
            _navigationView?.Menu.GetItem(0).SetChecked(true);
        }
        
        protected override void OnStop()
        {
            base.OnStop();
            
            // Restores the system bars while the activity is hidden, but the stored setting stays
            // unchanged so OnStart can bring full screen back.
            setFullScreen(false);
        }

        /// <summary>
        /// The button is set up once. Its click handler reads the current settings on each tap,
        /// and the icon is refreshed on every call.
        /// </summary>
        private void redrawFab()
        {
            // The click lambda captures and reassigns this variable, so each tap toggles the
            // latest stored value and not the one read when the button was set up.
            Settings settings;           

            try {
                settings = SettingsRepository.Get();

                if (_fab == null) {
                    _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
                    _fab.SetColorNormalResId(Resource.Color.colorSecondary);
                    _fab.SetColorPressedResId(Resource.Color.colorPrimary);
                    _fab.Alpha = 0.8f;
                    _fab.Click += (sender, e) => {
                        settings = SettingsRepository.Get();
                        settings.SmartHomeFullScreen = !settings.SmartHomeFullScreen;
                        setFullScreen(settings.SmartHomeFullScreen);
                        SettingsRepository.Save(settings);
                        redrawFab();
                    };
                }

                // The icon shows what a tap will do: enter full screen while not in full screen,
                // exit otherwise.
                _fab.SetImageResource(!settings.SmartHomeFullScreen ? Resource.Drawable.ic_fullscreen_toggle_symbol : Resource.Drawable.ic_fullscreen_exit_toggle_symbol);
            } catch {
            }
        }
               
        /// <summary>
        /// Runs on a background task and posts each window change to the main thread, so the call
        /// returns before the change is done. Entering full screen hides the action bar, waits 300
        /// ms, then sets the full-screen and translucent-navigation flags. Leaving shows the bar
        /// first, then clears those flags and makes the status bar visible.
        /// </summary>
        private void setFullScreen(bool fullScreen = true)
        {         
            Task.Run(async () =>
            {
                if (fullScreen) {
                    await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                    {
                        SupportActionBar.Hide();
                        return true;
                    });

                    await Task.Delay(300);

                    await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                    {
                        Window.AddFlags(WindowManagerFlags.Fullscreen);
                        Window.SetFlags(WindowManagerFlags.TranslucentNavigation, WindowManagerFlags.TranslucentNavigation);
                        return true;
                    });
                } else {
                    await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                    {
                        SupportActionBar.Show();
                        return true;
                    });

                    await Task.Delay(300);

                    await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
                    {
                        Window.ClearFlags(WindowManagerFlags.Fullscreen);
                        Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
                        Window.Attributes.Flags &= ~WindowManagerFlags.TranslucentNavigation;
                        return true;
                    });
                }
            });
        }


        /// <summary>
        /// Installs the toolbar as the action bar with the menu symbol as its up indicator, so the
        /// Home item in OnOptionsItemSelected opens the drawer.
        /// </summary>
        private void OnSetupDefaultSettings() {
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_symbol);
            SupportActionBar.SetShowHideAnimationEnabled(true);
            EasyCrossHelper.SetToolbarTitleEasyFont(SupportActionBar, toolbar);

            CustomClass.Context = this;
            
            _navigationView.Menu.GetItem(0).SetChecked(true);

            try {
                // Index 3 is the same item the shortcut methods enable and disable. It is hidden
                // below API 25, and otherwise enabled only when dynamic shortcuts exist. The index
                // is positional, so reordering the drawer menu changes which item this affects.
                if ((int)Build.VERSION.SdkInt < 25) {
                    _navigationView.Menu.GetItem(3).SetVisible(false);
                } else {
                    var shortcutManager = (ShortcutManager)GetSystemService(Context.ShortcutService);
                    _navigationView.Menu.GetItem(3).SetEnabled(shortcutManager.DynamicShortcuts.Any());
                }
            } catch (Exception) {                
            }                        

            // Every selected item is marked checked. toCheck stays true for settings, push
            // messages, configurations and any unmatched ID, and these leave full screen. The
            // cloud push and both shortcut items keep the current mode. The drawer closes in all
            // cases.
            _navigationView.NavigationItemSelected += (sender, e) => {
                e.MenuItem.SetChecked(true);
                var toCheck = true;

                switch (e.MenuItem.ItemId) {                    
                    case Resource.Id.nav_settings:
                        openMainSettings();
                    break;

                    case Resource.Id.nav_cloudmatic_push:
                        toCheck = false;
                        break;

                    case Resource.Id.nav_easy_push:
                        openEasyPushView();
                    break;

                    case Resource.Id.nav_configurations:
                        startConfigurationActivity();
                    break;

                    case Resource.Id.nav_add_shortcut:
                        toCheck = false;
                        openAddShortcutView();
                    break;

                    case Resource.Id.nav_remove_shortcuts:
                        toCheck = false;
                        RemoveAllDynamicShortcuts();
                    break;
                }

                if (toCheck) {
                    setFullScreen(false);
                }
                _drawerLayout.CloseDrawers();
            };
            //This is to change the font in NavigationView not yet supported by Xamarin
            CustomTypefaceSpan.ApplyFontToMenu(_navigationView.Menu);

            // Makes the drawer layout take the system bar insets into account.
            _drawerLayout.SetFitsSystemWindows(true);

            // Set version name
            try {
                var navigationHeader = _navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.tvHeader);
                navigationHeader.Typeface = CustomClass.GetInstance().EASYFontRegular;

                // The header reads the app name, then v and the package's version name; for a
                // version name of 2.1 it ends in "v2.1".
                var versionNumber = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
                var appName = Resources.GetString(Resource.String.app_name);
                navigationHeader.Text = $"{appName} v{versionNumber}";
                
                // The logo handler captures this counter, so it keeps counting across taps. Twenty
                // taps toggle the Developer setting, reset the counter and set _changedToDeveloper
                // so loadUrl navigates again.
                int clickCounter = 0;

                var cm_logo = _navigationView.GetHeaderView(0).FindViewById<ImageView>(Resource.Id.main_logo);
                cm_logo.Click += async (sender, e) => {
                    clickCounter++;
                    if (clickCounter >= 20) {
                        var config = SettingsRepository.Get();
                        config.Developer = !config.Developer;
                        SettingsRepository.Save(config);
                        var msg = config.Developer ? "Sie sind nun Entwickler" : "Sind sind nun kein Entwickler mehr";
                        Toast.MakeText(this, msg, ToastLength.Long).Show();
                        clickCounter = 0;
                        _changedToDeveloper = true;
                        var url = "";
                        if (!String.IsNullOrEmpty(_urlFromShortcut)) {
                            url = _urlFromShortcut;
                        } else {
                            // Without a shortcut URL, the configuration decides the address again.
                            url = await SmartHomeConfiguration.DetermineUrlAsync(true);
                        }
                        loadUrl(url);
                    }
                };
            } catch {
            }
        }
       
        private void OnWireUpEvents()
        {
        }

        /// <summary>
        /// An async void override, so everything after the first await runs after base.OnResume has
        /// returned. If no configuration is active, or neither its local nor its cloud part is
        /// defined, the configuration activity opens. The configuration is reloaded only when none
        /// is held or the active ID changed, and only then is a URL passed to loadUrl.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            // Read again on every resume from the intent that started the activity; null and
            // anything that is not an absolute http or https URL become empty.
            _urlFromShortcut = Intent.GetStringExtra("shortcutUrl");
            if (!isWebUrl(_urlFromShortcut)) {
                _urlFromShortcut = "";
            }

            var settings = await SettingsRepository.GetAsync();

            if (!settings.IsSmartHomeConfigurationActive) {
                startConfigurationActivity();
            } else {
                var recreateConfig = false;
                if (SmartHomeConfiguration == null || SmartHomeConfiguration.ID != settings.ActiveSmartHomeConfigurationId) {
                    SmartHomeConfiguration = await SmartHomeConfigurationRepository.Current.Get(settings.ActiveSmartHomeConfigurationId);
                    recreateConfig = true;
                }

                if (!SmartHomeConfiguration.Local.IsDefined && !SmartHomeConfiguration.CloudMatic.IsDefined) {
                    startConfigurationActivity();
                } else {
                    // Reinit WebView when the configuration changed, depending on the current network connection
                    if (recreateConfig) {
                        var url = "";
                        if (!String.IsNullOrEmpty(_urlFromShortcut)) {
                            url = _urlFromShortcut;
                        } else {
                            url = await SmartHomeConfiguration.DetermineUrlAsync(true);
                        }

                        // loadUrl still decides whether to navigate. After the first load, a
                        // changed configuration only loads if NeedRefreshWebView or another of its
                        // flags is set.
                        loadUrl(url);
                    }
                }
            }
        }

        /// <summary>
        /// Back closes the activity only from a page whose URL ends in /index.html. On any other
        /// page, including before a URL is loaded, it goes back in the WebView history when
        /// possible and is otherwise consumed.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {                
                if (!(_webViewUrl.Url ?? "").EndsWith("/index.html")) {
                    if (_webViewUrl.CanGoBack()) {
                        _webViewUrl.GoBack();
                    }
                    return true;
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Kept so the page load events can show and hide the refresh item.
            _menu = menu;
            MenuInflater.Inflate(Resource.Menu.smarthome, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Home opens the drawer. Refresh does nothing while a page is loading. With a local part
        /// defined, a background task determines the URL again, then loads and reloads on the main
        /// thread; otherwise the current page just reloads.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    _drawerLayout?.OpenDrawer(GravityCompat.Start);
                    break;

                case Resource.Id.menu_refresh:
                    if (!_isWebViewLoading) {
                        var settings = SettingsRepository.Get();

                        if (SmartHomeConfiguration == null) {
                            // Returns false without reaching the base implementation.
                            return false;
                        }

                        if (SmartHomeConfiguration.Local.IsDefined) {
                            // doingJob keeps a second tap from starting another refresh task while
                            // one is running.
                            if(!doingJob)
                            {
                                doingJob = true;
                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        var urlToLoad = await SmartHomeConfiguration.DetermineUrlAsync(true);

                                        await EasyCrossHelper.BeginInvokeOnMainThreadAsync(() => {
                                            loadUrl(urlToLoad);
                                            // Reload follows because loadUrl may skip navigation
                                            // when none of its flags is set.
                                            _webViewUrl.Reload();
                                            return true;
                                        });
                                    }
                                    finally
                                    {
                                        // Cleared in finally, so a failed URL lookup does not
                                        // block later refreshes.
                                        doingJob = false;
                                    }
                                });
                            }
                        } else {
                            _webViewUrl.Reload();
                        }                        
                    }
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
        
        /// <summary>
        /// Only the file chooser request is handled. The stored callback receives a one-element
        /// array with the picked URI, or null when the result is not OK or has no data. It is then
        /// cleared so it is answered only once; with no stored callback the result is dropped.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (requestCode == FILECHOOSER_RESULTCODE)
                {
                    if (null == UploadMessage) return;
                    Uri[] result = data == null || resultCode != Result.Ok ? null : new[] { data.Data };
                    try
                    {
                        UploadMessage.OnReceiveValue(result);
                    }
                    catch (Exception) {
                    }
                    UploadMessage = null;
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Set while a refresh task runs; read and written from the menu handler and the background
        /// task.
        /// </summary>
        private bool doingJob = false;

        private static bool isWebUrl(string url)
        {
            if (String.IsNullOrEmpty(url)) {
                return false;
            }

            return System.Uri.TryCreate(url, UriKind.Absolute, out var parsed)
                && (parsed.Scheme == System.Uri.UriSchemeHttp || parsed.Scheme == System.Uri.UriSchemeHttps);
        }


        /// <summary>
        /// Navigates only when the stored NeedRefreshWebView or _firstLoad, _wholeUiReload or
        /// _changedToDeveloper is set. It then clears all four and saves the settings; otherwise
        /// the call does nothing and the WebView keeps its page.
        /// </summary>
        private void loadUrl(String urlToLoad)
        {
            var settings = SettingsRepository.Get();
            if (settings.NeedRefreshWebView || _firstLoad || _wholeUiReload || _changedToDeveloper) {
                _changedToDeveloper = false;
                _wholeUiReload = false;
                _webViewUrl.LoadUrl(urlToLoad);
                settings.NeedRefreshWebView = false;
                _firstLoad = false;
                SettingsRepository.Save(settings);
            }
        }

        /// <summary>
        /// Passes openedForSettings as false, unlike openMainSettings, which passes true to the
        /// cloud activity.
        /// </summary>
        private void startConfigurationActivity()
        {
            var intent = new Intent(this, typeof(SmartHomeConfigurationsActivity));
            intent.PutExtra("openedForSettings", false);
            StartActivity(intent);
            OverridePendingTransition(BraraNo.Droid.Resource.Animation.open_next, BraraNo.Droid.Resource.Animation.open_main);
        }
                
        /// <summary>
        /// Acts only when a configuration exists and its local connection is not active. The cloud
        /// activity then opens with the configuration ID as a string.
        /// </summary>
        private void openMainSettings()
        {
            if (SmartHomeConfiguration == null) {
                return;
            }

            if (!SmartHomeConfiguration.IsLocalConnectionActive) {
                var intent = new Intent(this, typeof(CloudmaticCloudActivity));
                intent.PutExtra("openedForSettings", true);
                intent.PutExtra(CloudmaticCloudActivity.SMARTHOME_CONFIGURATION_ID, SmartHomeConfiguration.ID.ToString());
                StartActivity(intent);
                OverridePendingTransition(BraraNo.Droid.Resource.Animation.open_next, BraraNo.Droid.Resource.Animation.open_main);
            }
        }

        /// <summary>
        /// Opens the messages list when push data is available, otherwise the login screen.
        /// ClearTop with SingleTop brings an existing instance to the top instead of stacking
        /// another.
        /// </summary>
        private void openEasyPushView()
        {
            var targetActivity = EssentialSettings.PushDataAvailable ? typeof(PushMessagesActivity) : typeof(PushLoginActivity);
            var intent = new Intent(this, targetActivity);
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            OverridePendingTransition(BraraNo.Droid.Resource.Animation.open_next, BraraNo.Droid.Resource.Animation.open_main);
        }

        /// <summary>
        /// Asks for a name, then builds a shortcut that starts SplashActivity with the WebView's
        /// current URL as its shortcutUrl extra. Below API 25 it checks the launcher install
        /// permission and sends the legacy install broadcast, or requests the permission if it is
        /// missing. From API 25 it adds a dynamic shortcut and enables drawer item 3.
        /// </summary>
        private void openAddShortcutView()
        {
            var enterStringDialog = EnterStringDialog.NewInstance("", "Vergeben Sie einen Namen");
            enterStringDialog.OnAcceptValue += async (value) =>
            {
                try
                {
                    // Android 7 or lower
                    if ((int)Build.VERSION.SdkInt < 25)
                    {
                        var hasPermissions = ContextCompat.CheckSelfPermission(this, "com.android.launcher.permission.INSTALL_SHORTCUT");
                        if (hasPermissions == Android.Content.PM.Permission.Granted)
                        {
                            if ((int)Build.VERSION.SdkInt > 24) {
                                var builder = new ShortcutInfo.Builder(this, value);
                                builder.SetShortLabel(value);
                                builder.SetLongLabel(value);
                                builder.SetIcon(Android.Graphics.Drawables.Icon.CreateWithResource(this, Resource.Drawable.easy_app_icon));

                                var intent = new Intent(this, typeof(SplashActivity));
                                intent.SetAction("android.intent.action.CREATE_SHORTCUT");
                                intent.PutExtra("shortcutUrl", _webViewUrl.Url);

                                builder.SetIntent(intent);

                                var shortcutInfo = builder.Build();

                                var shortcutManager = (ShortcutManager)GetSystemService(Context.ShortcutService);
                                shortcutManager.SetDynamicShortcuts(new List<ShortcutInfo> { shortcutInfo } );
                            } else {
                                // So for old devices used the old way
                                var shortcutIntentOld = new Intent(this, typeof(SplashActivity));
                                shortcutIntentOld.SetAction(Intent.ActionMain);
                                shortcutIntentOld.PutExtra("shortcutUrl", _webViewUrl.Url);
                                
                                var sourceIcon = Intent.ShortcutIconResource.FromContext(this, Resource.Drawable.easy_app_icon);

                                Intent shortcut = new Intent();
                                shortcut.PutExtra(Intent.ExtraShortcutIntent, shortcutIntentOld);
                                shortcut.PutExtra(Intent.ExtraShortcutName, value);
                                shortcut.PutExtra(Intent.ExtraShortcutIconResource, sourceIcon);
                                shortcut.SetAction("com.android.launcher.action.INSTALL_SHORTCUT");

                                SendBroadcast(shortcut);
                                return;
                            }
                            
                        }
                        else if (hasPermissions != Android.Content.PM.Permission.Granted)
                        {
                            // Either way the permission is requested and the outcome is reported
                            // by OnRequestPermissionsResult. No shortcut is created on this tap,
                            // so the user has to try again.
                            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, "com.android.launcher.permission.INSTALL_SHORTCUT"))
                            {
                                var requiredPermissions = new string[] { "com.android.launcher.permission.INSTALL_SHORTCUT" };
                                    await UserDialogs.Instance.AlertAsync("Bitte erteilen Sie die Berechtigung zum Erstellen von Verknüpfungen", "Berechtigung", "OK");
                                    ActivityCompat.RequestPermissions(this, requiredPermissions, REQUEST_INSTALL_SHORTCUT);
                                return;
                            } else
                            {
                                ActivityCompat.RequestPermissions(this, new string[] { "com.android.launcher.permission.INSTALL_SHORTCUT" }, REQUEST_INSTALL_SHORTCUT);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Native support since Android 7.1
                        var shortcutManager = (ShortcutManager)GetSystemService(Context.ShortcutService);

                        var shortcutIntent = new Intent(this, typeof(SplashActivity));
                        shortcutIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ReorderToFront);
                        shortcutIntent.PutExtra("shortcutUrl", _webViewUrl.Url);
                        // SetFlags replaces the flags set above, so the intent ends up with
                        // ClearTop and SingleTop.
                        shortcutIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        shortcutIntent.AddCategory("android.intent.category.LAUNCHER");
                        shortcutIntent.SetAction(Intent.ActionMain);

                        // The ID is shortcut- followed by the entered name; the name Kitchen gives
                        // shortcut-Kitchen.
                        var shortcutInfo = new ShortcutInfo.Builder(this, $"shortcut-{value}")
                            .SetShortLabel(value)
                            .SetLongLabel(value)
                            .SetIcon(Android.Graphics.Drawables.Icon.CreateWithResource(ApplicationContext, Resource.Drawable.easy_app_icon))
                            .SetIntent(shortcutIntent).Build();

                        shortcutManager.AddDynamicShortcuts(new List<ShortcutInfo> { shortcutInfo });
                        _navigationView?.Menu?.GetItem(3)?.SetEnabled(true);
                        Toast.MakeText(this, $"Dynamische Verknüpfung {value} wurde erstellt und kann über das Android-Shortcut-Menu der App genutzt werden.", ToastLength.Long).Show();                        
                    }                                        
                }
                catch
                {
                }
            };

            // Shown through the fragment manager of the activity that the CurrentActivity plugin
            // reports as current.
            enterStringDialog.Show(CrossCurrentActivity.Current.Activity.FragmentManager, "EnterStringDialog");
        }

        /// <summary>
        /// After the user confirms, clears the app's dynamic shortcuts and disables drawer item 3.
        /// Errors from the dialog or the shortcut manager are ignored.
        /// </summary>
        private void RemoveAllDynamicShortcuts()
        {
            try {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = "Sollen die bestehenden Verknüpfungen gelöscht werden (Bestehende Verknüpfungen auf dem Home-Screen bleiben bestehen)?",
                    OkText = "Ja, löschen",
                    CancelText = "Abbrechen",
                    Title = "Verknüpfungen",
                    OnAction = (confirmed) => {
                        try {
                            if (confirmed) {
                                var shortcutManager = (ShortcutManager)GetSystemService(Context.ShortcutService);
                                shortcutManager.RemoveAllDynamicShortcuts();
                                _navigationView?.Menu?.GetItem(3)?.SetEnabled(false);
                            }
                        } catch (Exception) {}
                    }
                });
            } catch (Exception) { }
        }

        /// <summary>
        /// Handles only the shortcut request code. A single granted result shows the success alert;
        /// any other result, including an empty array, shows the refusal alert.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == REQUEST_INSTALL_SHORTCUT)
            {
                if (grantResults.Length == 1 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Die Berechtigung zum Erstellen von Verknüpfungen wurde erteilt - Verknüpfungen können nun erstellt werden", "Berechtigung", "OK");
                }
                else {                    
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Die Berechtigung zum Erstellen von Verknüpfungen wurde nicht erteilt - bitte erteilen Sie die Berechtigung, um Verknüpfungen erstellen zu können", "Berechtigung", "OK");
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
