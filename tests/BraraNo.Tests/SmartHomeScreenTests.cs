using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Android.Net.Http;
using Android.Webkit;
using AndroidStub;
using BraraNo.Droid;
using BraraNo.Host;
using BraraNo.Servers;
using BraraNo.Shared.BL;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;
using Xunit;
using static BraraNo.Tests.TestSupport;

namespace BraraNo.Tests
{
    /// <summary>The smart-home screen, driven through the host as a user does.</summary>
    public class SmartHomeScreenTests : IDisposable
    {
        /// <summary>
        /// The page expected for cloud id 1001 on version v2; most assertions compare loaded or
        /// current URLs against it.
        /// </summary>
        const string CloudUrl = "https://1001.cloud-service.example/cmsh/v2/index.html";
        readonly string _dir = TempDir("SmartHome");
        readonly string _serverDir;
        /// <summary>
        /// Two throwaway certificates; only the first is listed in the pinning file.
        /// </summary>
        readonly X509Certificate2 _pinned = SelfSigned("pinned"), _unknown = SelfSigned("unknown");
        readonly CloudServer _cloud;
        readonly int _port;
        readonly AppHost _host = new AppHost();

        public SmartHomeScreenTests()
        {
            // The cloud stand-in with its accounts and devices, pinning the key of one test certificate.
            _serverDir = Path.Combine(_dir, "server");
            Directory.CreateDirectory(_serverDir);
            foreach (var file in new[] { "accounts.json", "ccu-devices.json" })
                File.Copy(Path.Combine(Data, file), Path.Combine(_serverDir, file));
            // The pinning file is a JSON array holding one base64 SHA-256 hash of the
            // certificate's DER subject public key info.
            File.WriteAllText(Path.Combine(_serverDir, "keypinning.json"), $"[\"{Convert.ToBase64String(SHA256.HashData(_pinned.PublicKey.ExportSubjectPublicKeyInfo()))}\"]");
            _port = FreePort();
            _cloud = new CloudServer(_port, _serverDir);
            // The flag is static, so it is cleared here to stop a grant from an earlier test
            // carrying over.
            CloudMaticSmartHomeActivity.AccessGranted = false;
        }

        public void Dispose()
        {
            Device.Reset();
            _cloud.Dispose();
        }

        static X509Certificate2 SelfSigned(string name)
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Valid from one day ago to one day ahead, so neither certificate is expired by its
            // dates.
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        }

        /// <summary>The cloud configuration as the setup screens leave it (active, auto-login), then the app started.</summary>
        SmartHomeConfiguration Start(Action<SmartHomeConfiguration> edit = null)
        {
            UseDataFolder(_dir);
            var config = new SmartHomeConfiguration { ID = Guid.NewGuid(), Name = "Zuhause" };
            config.CloudMatic.Id = 1001;
            config.CloudMatic.Username = "anna";
            config.CloudMatic.Password = "sonne42";
            config.CloudMatic.IsAutoLoginActivated = true;
            edit?.Invoke(config);
            SmartHomeConfigurationRepository.Current.Save(config).Wait();
            var settings = SettingsRepository.Get(false);
            settings.ActiveSmartHomeConfigurationId = config.ID;
            // The settings mirror what finishing setup leaves: the configuration active, use type
            // 1 and a web view refresh pending.
            settings.TypeOfUse = 1;
            settings.NeedRefreshWebView = true;
            SettingsRepository.Save(settings);
            EssentialSettings.ActiveSmartHomeConfigurationId = config.ID.ToString();
            // The privacy acceptance is preset as the credentials screen would record it.
            EssentialSettings.HasAcceptedPrivacySettings = true;
            Restart();
            return config;
        }

        void Restart()
        {
            _host.Start(_dir, $"http://127.0.0.1:{_port}");
            HandedOver();
        }

        // The splash hands over from a thread-pool thread, which the host's idle wait does not see.
        static void HandedOver() => Until(() => Device.Top is Android.App.Activity top && !(top is SplashActivity) && !top.IsFinishing, 100);

        static T Top<T>() where T : Android.App.Activity => Assert.IsType<T>(Device.Top);

        /// <summary>
        /// Finds the web view of whatever activity is on top, through Device.Run.
        /// </summary>
        static WebView Web() => Device.Run(() => Device.Top.FindViewById<WebView>(BraraNo.Droid.Resource.Id.webview));

        [Fact]
        public void Opens_the_cloud_web_interface_and_without_a_connection_the_configurations()
        {
            // After start exactly one URL, the cloud page, has been loaded, the header shows the
            // version text, and no error was logged.
            Start();
            var screen = _host.Screen();
            Top<CloudMaticSmartHomeActivity>();
            Assert.Equal(new[] { CloudUrl }, Web().LoadedUrls);
            Assert.Contains("tvHeader TextView \"EASY App v", screen);
            Assert.Empty(Device.Errors);

            // With cloud id 0, the app opens the configurations list instead of the web screen.
            Start(c => c.CloudMatic.Id = 0);
            Top<SmartHomeConfigurationsActivity>();
        }

        [Fact]
        public void Web_view_client_logs_in_opens_help_and_inventory_and_checks_certificates()
        {
            Start();
            // Reaching the login page with auto-login on runs exactly three scripts in this order:
            // fill the user, fill the password, click the login button.
            _host.Navigate(CloudUrl + "#pageLogin");
            Assert.Equal(new[]
            {
                " (function() {document.getElementById('loginUser').value= 'anna';}) ();",
                " (function() {document.getElementById('loginPassword').value= 'sonne42';}) ();",
                "(function() {l=document.getElementById('btnLogin');e=document.createEvent('HTMLEvents');e.initEvent('click',true,true);l.dispatchEvent(e);})()",
            }, Web().EvaluatedJavascript);
            // After the page load the refresh item is visible and the toolbar progress view is
            // invisible.
            var refresh = (AndroidStub.MenuItem)Device.Run(() => Device.Top.OptionsMenu.FindItem(BraraNo.Droid.Resource.Id.menu_refresh));
            Assert.True(refresh.IsVisible);
            Assert.Equal("invisible", Device.Run(() => Device.Top.FindViewById(BraraNo.Droid.Resource.Id.toolbar_progress).Visibility.ToString().ToLowerInvariant()));

            // about:blank does not become the current URL; the web view stays on the cloud page.
            _host.Navigate("about:blank");
            Assert.Equal(CloudUrl, Web().Url);

            // A PDF link opens the help screen with the document URL-encoded into an online viewer
            // URL. A plain http link opens there unchanged.
            _host.Navigate("https://1001.cloud-service.example/hilfe/anleitung.pdf");
            Assert.Equal("https://docs.google.com/viewerng/viewer?url=https%3A%2F%2F1001.cloud-service.example%2Fhilfe%2Fanleitung.pdf",
                Device.Run(() => Top<EasyHelpActivity>().FindViewById<WebView>(BraraNo.Droid.Resource.Id.webViewUrl).Url));
            _host.Back();
            _host.Navigate("http://www.example.org/impressum");
            Assert.Equal("http://www.example.org/impressum", Device.Run(() => Top<EasyHelpActivity>().FindViewById<WebView>(BraraNo.Droid.Resource.Id.webViewUrl).Url));
            _host.Back();

            _host.Navigate($"http://127.0.0.1:{_port}/cmsh/inventory.cgi?call=getinventory");
            Until(() => Device.ExternalIntents.Any(i => i.Action == Android.Content.Intent.ActionView), 100);
            var view = Device.ExternalIntents.Last();
            Assert.Equal("text/*", view.Type);
            var csv = File.ReadAllText(new Uri(view.Data.ToString()).LocalPath);
            Assert.Contains("BidCos-RF;LEQ0123456;HM-CC-RT-DN;1.4", csv);

            // The pinned hashes are fetched first. An untrusted error for the pinned certificate
            // then proceeds, while an expired error for the unknown one is cancelled and reported
            // in a dialog.
            ServicePointConfiguration.GetValidHashesFromKeyPinningServer().Wait();
            var pinned = Device.Run(() => Web().ReceiveSslError(new SslError(SslErrorType.Untrusted, new SslCertificate(_pinned), CloudUrl)));
            Assert.True(pinned.Proceeded);
            var unknown = Device.Run(() => Web().ReceiveSslError(new SslError(SslErrorType.Expired, new SslCertificate(_unknown), CloudUrl)));
            Assert.True(unknown.Cancelled && !unknown.Proceeded);
            // Idle lets the posted dialog appear before the screen text is read.
            AppHost.Idle();
            Assert.Contains("Das Zertifikat ist abgelaufen. Die Seite wird nicht geladen.", _host.Screen());
            _host.Answer("OK");

            // Auto-login without a stored password fills an empty one.
            Start(c => c.CloudMatic.Password = null);
            _host.Navigate(CloudUrl + "#pageLogin");
            // Script 1 fills the password; with a null password it assigns an empty string.
            Assert.Contains("value= '';", Web().EvaluatedJavascript[1]);
            Assert.Empty(Device.Errors);
        }

        [Fact]
        public void Toolbar_and_drawer_fullscreen_shortcut_developer_mode_and_screens()
        {
            Start();
            // On this screen the Home button opens the navigation drawer.
            _host.Menu("home");
            Assert.Contains("drawer_layout DrawerLayout [open]", _host.Screen());

            // The fab toggles full screen and stores the choice. After a restart the screen comes
            // up in full screen, with the exit icon on the fab and the toolbar gone; a second tap
            // stores it off again.
            _host.Tap("fab");
            Assert.True(SettingsRepository.Get().SmartHomeFullScreen);
            Restart();
            _host.Wait(400);
            var screen = _host.Screen();
            Assert.Contains("(fullscreen)", screen);
            Assert.Contains("image=ic_fullscreen_exit_toggle_symbol", screen);
            Assert.Matches("toolbar Toolbar .*gone", screen);
            _host.Tap("fab");
            _host.Wait(400);
            Assert.False(SettingsRepository.Get().SmartHomeFullScreen);
            Assert.DoesNotContain("(fullscreen)", _host.Screen());

            // Adding a shortcut asks for a name, typed through the "-" target. Exactly one dynamic
            // shortcut is created, with id "shortcut-" plus the name and the current page URL as
            // its extra.
            _host.Drawer("nav_add_shortcut");
            _host.Type("-", "Küche");
            _host.Answer("OK");
            var shortcut = Assert.Single(Device.Shortcuts);
            Assert.Equal(("shortcut-Küche", CloudUrl), (shortcut.Id, shortcut.Intent.GetStringExtra("shortcutUrl")));
            Assert.Contains("Dynamische Verknüpfung Küche wurde erstellt", Device.Toasts.Last());
            // Confirming removal leaves no shortcut and disables the drawer item.
            _host.Drawer("nav_remove_shortcuts");
            _host.Answer("Ja, löschen");
            Assert.Empty(Device.Shortcuts);
            Assert.Contains("[Verknüpfungen entfernen disabled]", _host.Screen());

            // Twenty taps on the logo turn developer mode on, announce it in a toast and reload
            // the cloud page, so the load count grows.
            var loads = Web().LoadedUrls.Count;
            var logo = Device.Run(() => Device.Top.FindViewById(BraraNo.Droid.Resource.Id.main_logo));
            for (int i = 0; i < 20; i++)
                Device.Run(() => logo.PerformClick());
            AppHost.Idle();
            Assert.True(SettingsRepository.Get().Developer);
            Assert.Equal("Sie sind nun Entwickler", Device.Toasts.Last());
            Assert.Equal(CloudUrl, Web().LoadedUrls.Last());
            Assert.True(Web().LoadedUrls.Count > loads);

            _host.Menu("menu_refresh");
            // Between them, the developer-mode reload and the refresh add exactly two loads to the
            // count taken before the taps.
            Assert.Equal(loads + 2, Web().LoadedUrls.Count);

            _host.Drawer("nav_easy_push");
            Top<PushLoginActivity>();
            _host.Back();
            _host.Drawer("nav_configurations");
            Top<SmartHomeConfigurationsActivity>();
            Until(() => Device.Run(() => Device.Dialogs.Count == 0), 100); // loaded (the loading dialog would take the Back)
            _host.Back();
            _host.Drawer("nav_settings");
            // The settings item opens the credentials screen with the flag marking it as opened
            // from settings.
            Assert.True(Top<CloudmaticCloudActivity>().Intent.GetBooleanExtra("openedForSettings", false));
        }

        [Fact]
        public void Fullscreen_after_switching_the_configuration_and_developer_mode_keeps_both_across_a_restart()
        {
            // Adds and saves a second configuration through the list; saving switches the web
            // screen to that account's URL. Developer mode is then turned on with twenty logo
            // taps.
            Start();
            _host.Drawer("nav_configurations");
            Until(() => Device.Run(() => Device.Dialogs.Count == 0), 100);
            _host.Menu("action_setting_smarthomeconfigurations_add");
            _host.Type("txtName", "Ferienhaus");
            _host.Tap("btnCloudInstallation");
            Until(() => Device.Top is CloudmaticCloudActivity);
            _host.Type("txtCloudMaticId", "1002");
            _host.Type("txtCloudMaticUsername", "bernd");
            _host.Type("txtCloudMaticPassword", "regen17");
            _host.Check("checkBoxPrivacy", true);
            _host.Tap("btnSave");
            const string Ferienhaus = "https://1002.cloud-service.example/cmsh/v2/index.html";
            Until(() => _host.Screen().Contains($"url=\"{Ferienhaus}\""));
            var logo = Device.Run(() => Device.Top.FindViewById(BraraNo.Droid.Resource.Id.main_logo));
            for (int i = 0; i < 20; i++)
                Device.Run(() => logo.PerformClick());
            AppHost.Idle();

            // Full screen is switched on for the new configuration. After a restart its page, full
            // screen and developer mode are all still in place.
            _host.Tap("fab");
            Restart();
            _host.Wait(400);
            Assert.Contains($"url=\"{Ferienhaus}\"", _host.Screen());
            Assert.Contains("(fullscreen)", _host.Screen());
            Assert.True(SettingsRepository.Get(false).Developer);
        }

        [Fact]
        public void Back_walks_the_web_history_until_the_index_page()
        {
            // Back steps through the hash-navigation history. At the index page it closes the
            // screen, leaving no top activity.
            Start();
            _host.Navigate(CloudUrl + "#pageRooms");
            _host.Navigate(CloudUrl + "#pageFavorites");
            _host.Back();
            Assert.Equal(CloudUrl + "#pageRooms", Web().Url);
            _host.Back();
            Assert.Equal(CloudUrl, Web().Url);
            _host.Back();
            Assert.Null(Device.Top);

            // Back before the first page has loaded is kept; the page follows.
            Device.Run(() => { Device.Start(typeof(CloudMaticSmartHomeActivity)); Device.Back(); });
            Until(() => Web().Url == CloudUrl);
        }

        [Fact]
        public void File_chooser_opens_after_uploads_are_granted_and_answers_the_page_once()
        {
            Start();
            // Before the graphics page has been visited, a file request is declined.
            Assert.Contains("declined", _host.Do("file file:///sdcard/DCIM/bild.jpg"));
            _host.Navigate(CloudUrl + "#pageGraphics");
            // After that visit, a chosen file reaches the page as a one-element list and a cancel
            // reaches it as null.
            Assert.Equal("file: the page received [file:///sdcard/DCIM/bild.jpg]", _host.ChooseFile("file:///sdcard/DCIM/bild.jpg"));
            Assert.Equal("file: the page received null", _host.ChooseFile("cancel"));
        }

        [Fact]
        public void Help_page_shows_the_given_page_or_the_defaults_and_closes_with_home()
        {
            // A given URL and title are shown. A blank URL and an empty title fall back to the
            // default help page and title; Home returns to the smart-home screen.
            Start();
            _host.StartActivity("EasyHelpActivity", new Dictionary<string, string> { ["URL_TO_LOAD"] = "http://127.0.0.1/faq", ["TITLE"] = "FAQ" });
            Assert.Contains("webViewUrl WebView url=\"http://127.0.0.1/faq\"", _host.Screen());
            Assert.Equal("FAQ", Device.Top.Title);
            _host.Menu("home");
            _host.StartActivity("EasyHelpActivity", new Dictionary<string, string> { ["URL_TO_LOAD"] = " ", ["TITLE"] = "" });
            Assert.Equal(("EASY Hilfe", "http://kb.vendor.example/app"),
                Device.Run(() => (Device.Top.Title, Device.Top.FindViewById<WebView>(BraraNo.Droid.Resource.Id.webViewUrl).Url)));
            _host.Menu("home");
            Top<CloudMaticSmartHomeActivity>();
        }

        [Fact]
        public void Shortcut_web_url_takes_precedence_over_the_configured_address()
        {
            // An https shortcut URL from the splash intent replaces the configured address. An ftp
            // one is ignored, and the configured address loads.
            Start();
            _host.StartActivity("SplashActivity", new Dictionary<string, string> { ["shortcutUrl"] = CloudUrl + "#pageKueche" });
            HandedOver();
            Assert.Equal(CloudUrl + "#pageKueche", Web().Url);
            _host.StartActivity("SplashActivity", new Dictionary<string, string> { ["shortcutUrl"] = "ftp://127.0.0.1/kueche" });
            HandedOver();
            Assert.Equal(CloudUrl, Web().Url);
        }

        [Fact]
        public async System.Threading.Tasks.Task Local_host_when_it_answers_as_the_installation_else_the_cloud()
        {
            var config = new SmartHomeConfiguration();
            config.Local.Host = "127.0.0.1";
            config.CloudMatic.Id = 1001;
            using var local = new HttpListener();
            local.Prefixes.Add("http://127.0.0.1:80/cmsh/");
            local.Start();
            var page = "<title>CloudMatic SmartHome</title>";
            // Answers every /cmsh/ request with the current page text until the listener stops.
            // The handler captures page, so changing it changes later answers.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                while (local.IsListening)
                {
                    var context = await local.GetContextAsync();
                    var bytes = Encoding.UTF8.GetBytes(page);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            UseDataFolder(_dir);

            // A local answer with the expected title gives the local v2 URL. "It works!" does not
            // match, so the cloud URL is used instead; with the cloud fallback off, the local URL
            // is returned anyway.
            Assert.Equal("http://127.0.0.1/cmsh/v2/index.html", await config.DetermineUrlAsync(true));
            page = "It works!";
            Assert.Equal(CloudUrl, await config.DetermineUrlAsync(true));
            config.Local.UseCloudMaticWhenLocalNotReachable = false;
            Assert.Equal("http://127.0.0.1/cmsh/v2/index.html", await config.DetermineUrlAsync(true));
        }

        [Fact]
        public void Page_version_v2_or_v3_chosen_in_the_web_interface_is_loaded_next_time()
        {
            Start();
            // The v3 page opened in the web view is remembered and loaded after a restart; going
            // back to v2 switches it back.
            _host.Navigate("https://1001.cloud-service.example/cmsh/v3/index.html");
            Restart();
            Assert.Equal("https://1001.cloud-service.example/cmsh/v3/index.html", Web().Url);
            _host.Navigate(CloudUrl);
            Restart();
            Assert.Equal(CloudUrl, Web().Url);
        }

        [Fact]
        public void Local_login_script_escapes_backslash_and_quote_and_http_auth_gets_the_local_account()
        {
            // Local connection with auto-login off and the cloud fallback off. The local
            // credentials contain a single quote and a backslash.
            Start(c =>
            {
                c.IsLocalConnectionActive = true;
                c.CloudMatic.IsAutoLoginActivated = false;
                c.Local.Host = "127.0.0.1";
                c.Local.UseCloudMaticWhenLocalNotReachable = false;
                c.Local.Username = "o'brien";
                c.Local.Password = @"a\b'c";
            });
            _host.Navigate("http://127.0.0.1/cmsh/v2/index.html#pageLogin");
            var scripts = Web().EvaluatedJavascript;
            // The login scripts escape each backslash and single quote with a backslash, while the
            // HTTP auth request receives the raw values.
            Assert.Contains("value= 'o\\'brien'", scripts[0]);
            Assert.Contains(@"value= 'a\\b\'c'", scripts[1]);
            var auth = Device.Run(() => Web().ReceiveHttpAuthRequest("127.0.0.1", "CCU"));
            Assert.Equal(("o'brien", @"a\b'c"), (auth.Username, auth.Password));
        }
    }
}
