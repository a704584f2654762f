/*
 * A Xamarin.Forms content page whose code-behind does nothing beyond building the layout declared
 * in its XAML.
 */
using IOTPlatform.Pages.Login;
using IOTPlatform.Pages.Manage;
using IOTPlatform.Pages.System;

using Rg.Plugins.Popup.Extensions;
using IOTPlatform.Pages.Scan;
using ZXing.Net.Mobile.Forms;
using IOTPlatform.Pages.Pump;
using IOTPlatform.Pages.Gas;
using IOTPlatform.Pages.Light;
using IOTPlatform.Pages.Other;
using IOTPlatform.Pages.HeShiFa;
using IOTPlatform.Pages.ShuiShiJi;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Device.ShuifeiJi;

using IOTPlatform.CustomControl.Message;
using IOTPlatform.Pages.SetBasePoint;
using IOTPlatform.Pages.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            // Loads the XAML markup and creates its named elements; any code that touches those
            // elements must come after this call. With XamlCompilation set to Compile, the XAML is
            // checked at build time.
            InitializeComponent();
        }
    }
}
