/*
 * Renders CustomWKWebView as a native WebView with JavaScript, DOM storage and image loading
 * enabled, which navigates through a CustomWebViewClient built from the view's WebURL. Before the
 * page loads, syncCookie wipes all cookies, writes the API token as a URL-encoded token cookie for
 * one fixed host, and persists it. Only then does it load WebURL, so the page's first request can
 * carry the token.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.View;
using IOTPlatform.Droid.Renderer;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWKWebView), typeof(WebViewRenderer))]
namespace IOTPlatform.Droid.Renderer
{
    public class WebViewRenderer : ViewRenderer<CustomWKWebView, Android.Webkit.WebView>
    {
        CustomWKWebView m_view;
        Android.Webkit.WebView m_webView;

        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomWKWebView> e)
        {
            base.OnElementChanged(e);

            // Only the first attached element is rendered; replacement elements are ignored.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }

            m_view = e.NewElement;

            m_webView = new Android.Webkit.WebView(Android.App.Application.Context);
            m_webView.Settings.DomStorageEnabled = true;
            m_webView.Settings.BlockNetworkImage = false;
            m_webView.Settings.JavaScriptEnabled = true;
            m_webView.Settings.LoadsImagesAutomatically = true;
            //此处使用WebViewClient
            m_webView.SetWebViewClient(new CustomWebViewClient(m_view.WebURL));

            // Must come after m_webView is created, because syncCookie ends by loading the URL
            // into it.
            syncCookie(Iiot.Api.ApiClient.GetInstance().Token);

            SetNativeControl(m_webView);
            return;
        }

        [Obsolete]
        private void syncCookie(string cookieList)
        {
            string Url = "http://203.0.113.10:5001/real";

            CookieSyncManager.CreateInstance(MainActivity.Current);
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            cookieManager.RemoveSessionCookie();
            // Removes cookies for every site, not just the target host.
            cookieManager.RemoveAllCookie();

            //不使用Java.Net.URLEncoder这个字符串里面带有"," ";"这样的字符时，会进行编码，导致字符串传递错误。
            string encodeUrl = Java.Net.URLEncoder.Encode(cookieList, "UTF-8");
            //指定域名设置cookie
            cookieManager.SetCookie(Url, "token=" + encodeUrl);

            // API 21 and later persist cookies with Flush; older versions sync through the manager
            // instance created above.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                cookieManager.Flush();
            }
            else
            {
                CookieSyncManager.Instance.Sync();
            }

            m_webView.LoadUrl(m_view.WebURL);
        }
    }
}
