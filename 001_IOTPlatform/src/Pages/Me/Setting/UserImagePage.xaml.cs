/*
 * Shows one image from a URL as a full-screen page with no navigation bar, and its own back button
 * pops the page off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserImagePage : ContentPage
    {
        public UserImagePage(string url)
        {
            // With the bar hidden, the back button wired to IbtnBack_Click is the page's own way
            // back.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Every "icon" substring becomes "raw", so "a/icon/b.png" loads as "a/raw/b.png"; a
            // null url throws here.
            imgDevice.Source = url.Replace("icon", "raw");
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
