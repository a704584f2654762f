/*
 * Page that loads a server URL into its web view control and pops itself off the navigation stack
 * when the back button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DrawPage : ContentPage
    {
        private bool m_disposed = false;
        Xamarin.Forms.WebView m_webView;

        public DrawPage()
        {
            InitializeComponent();

            // cus_wkview is assigned by InitializeComponent, so WebURL has to be set after that
            // call.
            cus_wkview.WebURL = IOTPlatform.Common.ComConstants.ServerUrl(@"http://203.0.113.10:5006/Draw/Main/Index?id=1&name=PLC%E7%9B%91%E6%8E%A7%E7%94%BB%E9%9D%A2&companyid=89");
        }
        void IbtnBack_Click(object sender, System.EventArgs e)
        {
            lock (this)
            {
                // The flag makes repeated back clicks pop the page only once.
                if (m_disposed == false)
                {
                    this.Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }
    }
}
