/*
 * Builds the device control page from its compiled XAML layout; Shell navigation copies a
 * "deviceId" query parameter into the page's member of that name.
 */
using IOTPlatform._7.Service;
using IOTPlatform.Models;
using IOTPlatform.Pages._Base;
using IOTPlatform.ServerServices;
using IOTPlatform.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("deviceId", "deviceId")]
    public partial class DeviceControlPage : ContentPage
    {
        string wifiName = "";
        public DeviceControlPage()
        {
            // Must run first in the constructor, since XAML-named elements stay null until it
            // loads the layout.
            InitializeComponent ();
        }
    }
}
