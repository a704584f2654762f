using IOTPlatform.API;
using IOTPlatform.Helpers;
using IOTPlatform.Model;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
    }
}
