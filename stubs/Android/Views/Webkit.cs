// Stand-in for the Android platform (Mono.Android): Android.Webkit. The web view renders nothing; it keeps the URL,
// the back/forward history and the scripts it was given, and calls its clients' callbacks as Android does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public enum MixedContentHandling { NeverAllow = 1, CompatibilityMode = 2 }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public enum RenderPriority { Normal = 0, High = 1 }

        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool AllowFileAccess { get; set; } = true;
        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
        public RenderPriority Priority { get; private set; } = RenderPriority.Normal;
        public bool SupportZoom { get; private set; } = true;

        /// <summary>Deprecated on Android and without effect there; returns false.</summary>
        [Obsolete("deprecated")]
        public bool EnableSmoothTransition() => false;

        [Obsolete("deprecated")]
        public void SetRenderPriority(RenderPriority priority) => Priority = priority;

        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class WebResourceResponse : Java.Lang.Object
    {
    }

    /// <summary>The answer to an HTTP auth request; the stand-in records it.</summary>
    public class HttpAuthHandler : Java.Lang.Object
    {
        internal HttpAuthHandler() { }

        public bool Proceeded { get; private set; }
        public bool Cancelled { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        public void Proceed(string username, string password)
        {
            Username = username;
            Password = password;
            Proceeded = true;
        }

        public void Cancel() => Cancelled = true;
    }

    /// <summary>The answer to an SSL error; the stand-in records it (it may come later, from a dialog).</summary>
    public class SslErrorHandler : Java.Lang.Object
    {
        internal SslErrorHandler() { }

        public bool Proceeded { get; private set; }
        public bool Cancelled { get; private set; }

        public void Proceed() => Proceeded = true;

        public void Cancel() => Cancelled = true;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }

        public virtual void OnPageFinished(WebView view, string url) { }

        /// <summary>Android's default cancels the request.</summary>
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm)
            => handler.Cancel();

        /// <summary>Android's default cancels the load.</summary>
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            => handler.Cancel();

        [Obsolete("deprecated")]
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;

        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            => false;

        public abstract class FileChooserParams : Java.Lang.Object
        {
        }

        internal sealed class ChooserParams : FileChooserParams
        {
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        private static readonly CookieManager TheInstance = new CookieManager();
        private bool _accept = true;

        private CookieManager() { }

        public static CookieManager Instance => TheInstance;

        public void SetAcceptCookie(bool accept) => _accept = accept;
    }

    /// <summary>
    /// A web view without rendering. LoadUrl (the app's own loads) and Navigate (the page following a link,
    /// stand-in entry for the host) load a page: the history is updated and, posted to the UI thread as
    /// Android does, the client gets OnPageStarted, ShouldInterceptRequest and OnPageFinished.
    /// "javascript:" URLs are recorded in EvaluatedJavascript and not navigated.
    /// </summary>
    public class WebView : ViewGroup
    {
        private readonly List<string> _history = new List<string>();
        private int _index = -1;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();
        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The current page's URL; null before the first load.</summary>
        public string Url { get; private set; }

        /// <summary>Stand-in record: the script of every "javascript:" load, in order.</summary>
        public List<string> EvaluatedJavascript { get; } = new List<string>();

        /// <summary>Stand-in record: every page load (URL) that reached the client, in order.</summary>
        public List<string> LoadedUrls { get; } = new List<string>();

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client ?? new WebViewClient();

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void LoadUrl(string url)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                EvaluatedJavascript.Add(url.Substring("javascript:".Length));
                return;
            }
            if (_index < _history.Count - 1) _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            _index = _history.Count - 1;
            StartPage(url);
        }

        /// <summary>
        /// Stand-in entry for the host: the page navigates to url (a link, a redirect, a form). The client's
        /// ShouldOverrideUrlLoading decides; when it returns false the page is loaded. Returns true if loaded.
        /// </summary>
        public bool Navigate(string url)
        {
            if (WebViewClient.ShouldOverrideUrlLoading(this, url)) return false;
            LoadUrl(url);
            return true;
        }

        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (!CanGoBack()) return;
            _index--;
            StartPage(_history[_index]);
        }

        public void Reload()
        {
            if (_index >= 0) StartPage(_history[_index]);
        }

        private void StartPage(string url)
        {
            Url = url;
            AndroidStub.Device.Post(() =>
            {
                if (Url != url) return; // a newer load replaced this one before it started
                LoadedUrls.Add(url);
                WebViewClient.OnPageStarted(this, url, null);
                WebViewClient.ShouldInterceptRequest(this, url);
                AndroidStub.Device.Post(() =>
                {
                    if (Url == url) WebViewClient.OnPageFinished(this, url);
                });
            });
        }

        /// <summary>Stand-in entry for the host: the page's server asks for HTTP authentication.</summary>
        public HttpAuthHandler ReceiveHttpAuthRequest(string host, string realm)
        {
            var handler = new HttpAuthHandler();
            WebViewClient.OnReceivedHttpAuthRequest(this, handler, host, realm);
            return handler;
        }

        /// <summary>Stand-in entry for the host: loading the page met an SSL error. The answer may come later.</summary>
        public SslErrorHandler ReceiveSslError(Android.Net.Http.SslError error)
        {
            var handler = new SslErrorHandler();
            WebViewClient.OnReceivedSslError(this, handler, error);
            return handler;
        }

        /// <summary>
        /// Stand-in entry for the host: the page's &lt;input type=file&gt; was tapped. Returns the chrome client's
        /// answer (false without a chrome client); the chosen value arrives later in callback.
        /// </summary>
        public bool ShowFileChooser(IValueCallback callback)
            => WebChromeClient != null && WebChromeClient.OnShowFileChooser(this, callback, new WebChromeClient.ChooserParams());
    }
}

namespace AndroidStub
{
    using Android.Webkit;

    /// <summary>Stand-in callback for WebView.ShowFileChooser: records every value received.</summary>
    public class ValueCallback : IValueCallback
    {
        public List<Java.Lang.Object> Values { get; } = new List<Java.Lang.Object>();

        public void OnReceiveValue(Java.Lang.Object value)
        {
            lock (Values) Values.Add(value);
        }
    }
}
