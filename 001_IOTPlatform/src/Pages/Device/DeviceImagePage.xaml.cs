/*
 * Shows a device image from a URL on a page with no navigation bar, and its back button pops the
 * page.
 */
using IOTPlatform.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceImagePage : ContentPage
    {
        public DeviceImagePage(string url)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Every "icon" in the URL becomes "raw", so .../icon/a.png loads .../raw/a.png.
            imgDevice.Source = url.Replace("icon", "raw");
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
