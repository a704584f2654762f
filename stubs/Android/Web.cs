// Stand-in for Android.Webkit (the web view, its settings and clients, the cookie manager), Android.OS.Build and
// Java's URLEncoder, as the web view renderer calls them: the web view keeps the address it loads (the phone prints it
// with the cookie set for that address); pages are not fetched or drawn.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1
    }

    public enum CacheModes
    {
        Default = -1,
        NoCache = 2
    }

    public class WebSettings
    {
        public enum RenderPriority
        {
            Normal,
            High
        }

        public bool DomStorageEnabled { get; set; }
        public bool BlockNetworkImage { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool PluginsEnabled { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public CacheModes CacheMode { get; set; }

        public void SetSupportZoom(bool support) { }
        public void SetRenderPriority(RenderPriority priority) { }
    }

    public class WebViewClient
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient
    {
    }

    public class WebView : Android.Views.View
    {
        WebViewClient m_client;

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>The address loaded last.</summary>
        public string Url { get; private set; }
        public int ContentHeight => Url == null ? 0 : 1;
        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }

        public void SetWebViewClient(WebViewClient client) => m_client = client;
        public void SetWebChromeClient(WebChromeClient client) { }
        public void SetVerticalScrollbarOverlay(bool overlay) { }
        public void SetHorizontalScrollbarOverlay(bool overlay) { }

        public void LoadUrl(string url)
        {
            Url = url;
            // No page is fetched: the client's page-finished callback runs at once, within this
            // call, and ShouldOverrideUrlLoading is never called, unlike Android, which loads
            // asynchronously.
            m_client?.OnPageFinished(this, url);
        }

        public void Reload() => m_client?.OnPageFinished(this, Url);
    }

    public class CookieSyncManager
    {
        public static CookieSyncManager Instance { get; private set; }

        public static CookieSyncManager CreateInstance(Android.Content.Context context) => Instance ??= new CookieSyncManager();

        public void Sync() { }
    }

    /// <summary>Cookies by address (scheme, host and port).</summary>
    public class CookieManager
    {
        readonly Dictionary<string, string> m_cookies = new Dictionary<string, string>();

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie { get; private set; }

        static string Origin(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : url;

        public void SetAcceptCookie(bool accept) => AcceptCookie = accept;
        public void RemoveSessionCookie() => m_cookies.Clear();
        public void RemoveAllCookie() => m_cookies.Clear();
        /// <summary>
        /// Each origin holds one value, so a new cookie replaces every earlier one for that
        /// address, unlike Android, which keeps cookies by name.
        /// </summary>
        public void SetCookie(string url, string value) => m_cookies[Origin(url)] = value;
        public string GetCookie(string url) => url != null && m_cookies.TryGetValue(Origin(url), out var v) ? v : null;
        public void Flush() { }
    }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        /// <summary>
        /// The charset name is ignored and the text is always encoded as UTF-8, unlike Java, which
        /// uses the named charset.
        /// </summary>
        public static string Encode(string s, string enc) => System.Net.WebUtility.UrlEncode(s);
    }
}
