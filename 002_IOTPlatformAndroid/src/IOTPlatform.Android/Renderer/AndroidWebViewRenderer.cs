/*
 * Renders the shared CustomWKWebView as a native Android WebView, registered through
 * ExportRenderer. On first attachment, OnElementChanged builds and configures the WebView, then
 * picks what to load. Without an API token, it loads the fixed PrivatePolycy URL and keeps
 * navigation on it with CustomWebViewClient. With a token, syncCookie writes the token as a cookie
 * and loads the element's WebURL. A change to IsReloadData reloads the page, and OnLayout sizes
 * m_layout to the renderer's bounds.
 */
using Android.Webkit;
using IOTPlatform.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWKWebView), typeof(IOTPlatform.Droid.Renderer.AndroidWebViewRenderer))]
namespace IOTPlatform.Droid.Renderer
{
    public class AndroidWebViewRenderer: Xamarin.Forms.Platform.Android.ViewRenderer<CustomWKWebView, Android.Webkit.WebView>
    {

        /// <summary>
        /// Web client that polls for content height after a page finishes, then assigns a fixed
        /// size to the static element; it also blocks every navigation inside the view.
        /// </summary>
        private class XamWebViewClient : Android.Webkit.WebViewClient
        {
            public override async void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                if (m_view != null)
                {
                    #region 设置webview高度
                    // The counter caps the wait at 10 polls of 100 ms, about one second, for
                    // ContentHeight to become non-zero.
                    int i = 10;
                    while (view.ContentHeight == 0 && i-- > 0)
                    {
                        await Task.Delay(100);
                    }

                    // The size applied is the same 200 by 300 whether or not the content height
                    // became non-zero.
                    m_view.WidthRequest = 200;
                    m_view.HeightRequest = 300;
                    #endregion

                }
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                // Returning true tells the WebView the URL was handled, so the link is not
                // followed.
                return true;
            }
        }


        private Android.Widget.LinearLayout m_layout;
        /// <summary>
        /// Static, so it is shared by every renderer instance; the most recently attached element
        /// overwrites it.
        /// </summary>
        private static CustomWKWebView m_view;
        private Android.Webkit.WebView m_webView;
        public AndroidWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomWKWebView> e)
        {
            base.OnElementChanged(e);
            // The view is configured only on first attachment. Detach (NewElement null) and
            // re-parenting (OldElement set) are skipped, so the native view is built once.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }
            m_layout = new Android.Widget.LinearLayout(this.Context);
            m_view = e.NewElement;
            // The WebView is created with the application context, not the renderer's context.
            m_webView = new Android.Webkit.WebView(Android.App.Application.Context);
            Android.Webkit.WebSettings settings = m_webView.Settings;

            settings.DomStorageEnabled = true; // 开启DOM storage，支持HTML5的本地缓存和存储。默认false
            settings.LoadsImagesAutomatically = true; // 是否自动加载图片
            settings.LoadWithOverviewMode = true;
            settings.AllowContentAccess = true;

            m_webView.VerticalScrollBarEnabled = false;
            m_webView.SetVerticalScrollbarOverlay(false);

            m_webView.HorizontalScrollBarEnabled = false;
            m_webView.SetHorizontalScrollbarOverlay(false);

            settings.UseWideViewPort = true;
            settings.LoadWithOverviewMode = true;
            settings.SetSupportZoom(true);
            settings.BuiltInZoomControls = true;
            settings.DisplayZoomControls = false;

            // MixedContentMode is set only above API 21; AlwaysAllow lets an https page load http
            // resources.
            if ((int)Android.OS.Build.VERSION.SdkInt > 21)
            {
                settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
            }
            settings.BlockNetworkImage = false;
            // NoCache makes every load, including Reload, go to the network.
            settings.CacheMode = CacheModes.NoCache;
            m_webView.Enabled = false;
            settings.JavaScriptEnabled = true; // 如果访问的页面中有Javascript，则webview必须设置支持Javascript
            m_webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());
            settings.PluginsEnabled = true; // 是否支持插件

            settings.SetRenderPriority(Android.Webkit.WebSettings.RenderPriority.High);
            settings.UseWideViewPort = true;
            m_webView.ScrollBarSize = 0;
            m_webView.ScrollBarStyle = Android.Views.ScrollbarStyles.InsideOverlay;
            //检查本地是否存在token，如果存在，请求使用token,如过不存在直接加载
            if (string.IsNullOrEmpty(Iiot.Api.ApiClient.GetInstance().Token))
            {
                // This client reloads the same URL on any navigation, so links on the policy page
                // never leave it.
                m_webView.SetWebViewClient(new CustomWebViewClient(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:6021/PrivatePolycy")));
                m_webView.LoadUrl(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:6021/PrivatePolycy"));
            }
            else
            {
                // syncCookie both sets the token cookie and loads WebURL, so this branch needs no
                // LoadUrl of its own.
                syncCookie(Iiot.Api.ApiClient.GetInstance().Token);
            }
            
            // The configured WebView becomes the native control only after the content to load has
            // been chosen.
            SetNativeControl((Android.Webkit.WebView)m_webView);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            try
            {
                // Exceptions from base handling or from Reload are swallowed, leaving the view as
                // it was.
                base.OnElementPropertyChanged(sender, e);

                // Matching the bindable property's name reacts only to IsReloadData; any value
                // change, to true or to false, reloads.
                if (e.PropertyName == CustomWKWebView.IsReloadDataProperty.PropertyName)
                {
                    m_webView.Reload();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces all stored cookies with a single URL-encoded token cookie for the ComConstants
        /// server URL, persists it, then loads the element's WebURL. An empty token returns early
        /// without loading anything.
        /// </summary>
        [Obsolete]
        private void syncCookie(string cookieList)
        {
            if (string.IsNullOrEmpty(cookieList))
            {
                return;
            }
            var domainstr = IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.11:5001/real");
            CookieSyncManager.CreateInstance(MainActivity.Current);
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // Clearing session and all other cookies first leaves the token as the only cookie
            // stored.
            cookieManager.RemoveSessionCookie();
            cookieManager.RemoveAllCookie();
            // URL-encoding keeps characters such as ';' or '=' in the token from breaking the
            // cookie string.
            string cookies = Java.Net.URLEncoder.Encode(cookieList, "UTF-8");
            cookieManager.SetCookie(domainstr, "token=" + cookies);
            
            // From API 21, Flush persists cookies; older versions rely on CookieSyncManager.Sync.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                cookieManager.Flush();
            }
            else
            {
                CookieSyncManager.Instance.Sync();
            }

            //使用WebView加载
            m_webView.LoadUrl(m_view.WebURL);
        }

        /// <summary>
        /// Measures m_layout to exactly the renderer's bounds and places it at the origin; for
        /// example, l=0 and r=720 give a width of 720.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var msw = Android.Views.View.MeasureSpec.MakeMeasureSpec(r - l, Android.Views.MeasureSpecMode.Exactly);
            var msh = Android.Views.View.MeasureSpec.MakeMeasureSpec(b - t, Android.Views.MeasureSpecMode.Exactly);

            // 设定子元素大小
            m_layout.Measure(msw, msh);
            // 给子元素安排位置和大小
            m_layout.Layout(0, 0, r - l, b - t);
        }
    }

    /// <summary>
    /// Web client that cancels every navigation and loads its fixed m_url instead.
    /// </summary>
    public class CustomWebViewClient : Android.Webkit.WebViewClient
    {
        string m_url;
        public CustomWebViewClient(string url)
        {
            m_url = url;
        }
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            view.LoadUrl(m_url);
            return true;
        }
    }
}
