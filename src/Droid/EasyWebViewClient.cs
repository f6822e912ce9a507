/*
 * Drives the smart-home web app inside a WebView. It answers HTTP auth with local credentials, and
 * on SSL errors it loads only pinned certificates. It hands inventory, PDF and off-site links to
 * events the host handles. After each page load it fills in and submits the login form, stores the
 * V2/V3 choice, reopens a shortcut URL and asks for storage permission on the graphics page.
 * Across callbacks it shares manualLogout, which is set when a logout request passes and read on
 * the next login page. It also shares shortcutUrlNeedToBeLoaded, which is re-armed after
 * auto-login.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Webkit;
using BraraNo.Droid.Helpers;
using BraraNo.Shared;
using BraraNo.Shared.DAL;
using BraraNo.Shared.Services;

namespace BraraNo.Droid
{
    public class EasyWebViewClient : WebViewClient
    {
        public delegate void OnEasyPageStarted();
        public delegate void OnEasyPageLoggedout();
        public delegate void OnEasyPageEnded();
        public delegate void OnOpenPdfTriggeredEvent(string url);
        public delegate void OnOpenInventoryEvent(string url);
        public delegate void OnOpenHomepageEvent(string url);

        /// <summary>
        /// Page to open after startup or login; empty means there is no shortcut.
        /// </summary>
        string shortcutUrl = "";
        /// <summary>
        /// True while the shortcut still has to be opened. The constructor sets it only when a
        /// shortcut is given.
        /// </summary>
        bool shortcutUrlNeedToBeLoaded = true;

		public EasyWebViewClient(string shortcutUrl, CloudMaticSmartHomeActivity activity)
		{
            this.shortcutUrl = shortcutUrl;
            this.activity = activity;

            this.shortcutUrlNeedToBeLoaded = !String.IsNullOrEmpty(shortcutUrl);
		}


        /// <summary>
        /// Set when a request with "call=logout" passes ShouldInterceptRequest, so the next login
        /// page is not filled in and submitted automatically.
        /// </summary>
        bool manualLogout = false;
        public event OnEasyPageStarted OnEasyPageStartedEvent;
        public event OnEasyPageEnded OnEasyPageEndedEvent;
        public event OnEasyPageLoggedout OnEasyPageLoggedoutEvent;
        public event OnOpenPdfTriggeredEvent OnOpenPdfTriggered;
        public event OnOpenInventoryEvent OnOpenInventory;
        public event OnOpenHomepageEvent OnOpenHomepage;

        /// <summary>
        /// Supplies the SmartHomeConfiguration whose hosts and credentials the auth, link and
        /// page-finished callbacks read.
        /// </summary>
        private readonly CloudMaticSmartHomeActivity activity;


        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);

            if (OnEasyPageStartedEvent != null)
                OnEasyPageStartedEvent();
        }

        public override void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
        {
            // Stored local username and password are sent only while the local connection is
            // active; otherwise the base class handles the request.
            if (activity.SmartHomeConfiguration.IsLocalConnectionActive)
            {
                handler.Proceed(activity.SmartHomeConfiguration.Local.Username, activity.SmartHomeConfiguration.Local.Password);
            }
            else
            {
                base.OnReceivedHttpAuthRequest(view, handler, host, realm);
            }
        }


        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            var certificate = new Certificate(error.Url, error.Certificate);
            // Whatever the error type, the page loads when the certificate's public key matches
            // the pinning hash.
            bool hashValid = ServicePointConfiguration.ValidatePublicKeyPinningHash(certificate.X509Certificate);

			if (hashValid)
			{
                handler.Proceed();
				return;
			}

			string message = "Certificate error.";
			// Error types not listed here keep the generic English text.
			switch (error.PrimaryError)
			{
				case SslErrorType.Untrusted:
					message = "Das Zertifikat ist nicht bekannt.";
					break;
				case SslErrorType.Expired:
					message = "Das Zertifikat ist abgelaufen.";
					break;
				case SslErrorType.Idmismatch:
					message = "Die Zertifikat ID stimmt nicht überein.";
					break;
				case SslErrorType.Notyetvalid:
					message = "Das Zertifikat ist noch nicht gültig.";
					break;
			}

			// A certificate that is neither trusted nor pinned may belong to an intercepted
			// connection: the page is not loaded, the user is told why.
			message += " Die Seite wird nicht geladen.";
			handler.Cancel();

            // This is not awaited, so the callback returns right after cancelling the load while
            // the alert shows on the main thread.
            EasyCrossHelper.BeginInvokeOnMainThreadAsync(() =>
            {
	            Acr.UserDialogs.UserDialogs.Instance.Alert(message, "SSL-Fehler", "OK");
	            return true;
            });
		}


        [Obsolete]
        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
		{
			// This override sees every resource request, not only navigations, so a logout called
			// from page script is noticed too.
			if (url.Contains("call=logout"))
			{
				manualLogout = true;
			}

			return base.ShouldInterceptRequest(view, url);
		}

        [Obsolete]
		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			try
			{
                var settings = SettingsRepository.Get(false);
				// Returning false lets the WebView load the URL itself. about:blank is let through
				// early only when no local installation is active.
				if (url == "about:blank" && settings.IsLocalInstallationActive == false)
					return false;

				// Matching ignores case. The inventory URL still loads in this view after the
				// event fires, because false is returned.
				if(url.ToLower().Contains("call=getinventory"))
				{
					OnOpenInventory ?. Invoke(url);
					return false;
				}

				if (url.ToLower().Contains(".pdf"))
				{
					if (OnOpenPdfTriggered != null)
                    {
                        // A PDF link passing this check is swapped for the fixed manual address,
                        // and other PDF links are passed unchanged. Without a subscriber the PDF
                        // still loads in the view.
                        if (url.ToLower().Contains("cloudmatic"))
						{
							OnOpenPdfTriggered("http://kb.vendor.example/_media/cloudmatic/smarthome/cloudmatic_v2_1.pdf");
						}
						else
						{
							OnOpenPdfTriggered(url);
                        }
                    }

					return false;
				}

                // This is true only when a local host is configured and the lower-cased URL
                // contains it.
                bool hasLocalNetwork = false;
                if (!string.IsNullOrEmpty(EasyConvert.ToString(activity.SmartHomeConfiguration.Local.Host)))
                    hasLocalNetwork = url.ToLower().Contains(EasyConvert.ToString(activity.SmartHomeConfiguration.Local.Host));

                // A link outside the cloud service, the VPN service and the local host counts as
                // off-site. With a subscriber, the event receives the URL and the view is told to
                // load its current address again.
                if (!url.ToLower().Contains("cloud-service.example") &&
                    !hasLocalNetwork &&
                    !url.ToLower().Contains("vpn-service.example"))
                {
                    if (OnOpenHomepage != null)
                    {
                        OnOpenHomepage(url);
                        view.LoadUrl(view.Url);
                        return false;
                    }

                    return false;
                }

                return base.ShouldOverrideUrlLoading(view, url);
            }
            catch (Exception e)
			{
				// Any failure while reading settings or configuration falls back to the base
				// decision.
				return base.ShouldOverrideUrlLoading(view, url);
            }
            
        }

		public override async void OnPageFinished(WebView view, string url)
		{
            base.OnPageFinished(view, url);

            var settings = SettingsRepository.Get(false);
 
            // A blank or empty page is replaced by the URL the configuration determines, and a
            // failure there shows an alert. This early return skips auto-login, the shortcut,
            // permissions and OnEasyPageEndedEvent.
            if(url == "about:blank" || string.IsNullOrEmpty(url))
            {
                try
                {
                    var websiteUrl = await activity.SmartHomeConfiguration.DetermineUrlAsync(true);
                    view.LoadUrl(websiteUrl);
                }
                catch(Exception e)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Fehler beim Laden der Seite: " + e.Message);
                }
        
                return;
            }

            bool loadingV3Version = url.Contains("/v3/index.html");
            bool loadingV2Version = url.Contains("/v2/index.html");

            // Only a URL with exactly one of the two version paths updates the choice, both in
            // EssentialSettings and in the saved settings. A URL with both or neither changes
            // nothing.
            if(loadingV3Version && !loadingV2Version)
            {
                EssentialSettings.UserChosenV3 = true;
		        settings.UserChosenV3 = true;
		        SettingsRepository.Save(settings);
            }

            if(!loadingV3Version && loadingV2Version)
            {
		        settings.UserChosenV3 = false;
                EssentialSettings.UserChosenV3 = false;
                SettingsRepository.Save(settings);
            }

			bool openLoginPage = url.Contains("#pageLogin");

			// Auto-login needs cloud auto-login or an active local connection, plus a login page
			// that was not reached by a manual logout.
			if (activity.SmartHomeConfiguration.CloudMatic.IsAutoLoginActivated ||
				activity.SmartHomeConfiguration.IsLocalConnectionActive)
			{
				
				if (openLoginPage && !manualLogout)
				{
					var username = activity.SmartHomeConfiguration.CloudMatic.Username;
					var password = activity.SmartHomeConfiguration.CloudMatic.Password;

					// Local credentials replace the cloud ones only when the local connection is
					// active and the configuration is defined.
					if (activity.SmartHomeConfiguration.IsLocalConnectionActive && activity.SmartHomeConfiguration.IsDefined)
					{
						username = activity.SmartHomeConfiguration.Local.Username;
						password = activity.SmartHomeConfiguration.Local.Password;
					}

					// Backslashes must be escaped before quotes, because the other order would
					// double the backslashes just added and unescape the quote. Example: a'b\c
					// becomes a\'b\\c inside the single-quoted script literal.
					password = password?.Replace("\\", "\\\\").Replace("'", "\\'");
					username = username?.Replace("\\", "\\\\").Replace("'", "\\'");

					view.LoadUrl("javascript: (function() {document.getElementById('loginUser').value= '" + username + "';}) ();");
					view.LoadUrl("javascript: (function() {document.getElementById('loginPassword').value= '" + password + "';}) ();");
					// The three scripts run in order: user, password, then a synthetic click event
					// so the page's click handlers on the login button fire.
					view.LoadUrl("javascript:(function() {l=document.getElementById('btnLogin');e=document.createEvent('HTMLEvents');e.initEvent('click',true,true);l.dispatchEvent(e);})()");

					manualLogout = false;
					// Re-armed so the shortcut can be opened again once the login lands.
					shortcutUrlNeedToBeLoaded = true;
				}
				else if (openLoginPage)
				{
					// The login page after a manual logout stays empty; a later one logs in again.
					manualLogout = false;
				}
			}

			if (shortcutUrlNeedToBeLoaded)
			{
				var currentLoadedWebsiteUrl = "";
				if (!string.IsNullOrEmpty(shortcutUrl))
				{
					currentLoadedWebsiteUrl = shortcutUrl;
				}
				else
				{
					currentLoadedWebsiteUrl = await activity.SmartHomeConfiguration.DetermineUrlAsync(true);
				}


				if (!string.IsNullOrEmpty(shortcutUrl) && currentLoadedWebsiteUrl == url)
				{
					view.LoadUrl(shortcutUrl);
				}
			}

			// Once the shortcut page itself has finished loading, the flag is cleared and later
			// loads leave the shortcut alone.
			if (shortcutUrl == url && !string.IsNullOrWhiteSpace(shortcutUrl))
			{
				shortcutUrlNeedToBeLoaded = false;
			}

			// On the graphics page, storage access is checked; a rationale alert may come first,
			// then a request. Any exception here is swallowed, so the end event still fires.
			if (url.Contains("#pageGraphics"))
			{

				try
				{
					var checkStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

					if (checkStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
					{


						if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
						{
							await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Für das Hochladen von Bildern wird der Zugriff auf den Speicher benötigt.", "Berechtigung wird benötigt", "OK");
						}

						var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Storage });
						checkStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];

					}

					// A grant sets the static AccessGranted flag. An Unknown result shows no
					// message, and any other refusal shows an alert.
					if (checkStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
					{
						CloudMaticSmartHomeActivity.AccessGranted = true;
					}
					else if (checkStatus != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
					{
						await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Die Berechtigung für den Zugriff wurde nicht erlaubt, bitte versuche es erneut.", "Berechtigung");
					}
				}
				catch
                {

				}
            }

            // This is raised after every other step of a non-blank page.
            OnEasyPageEndedEvent?.Invoke();
		}

	}
}
