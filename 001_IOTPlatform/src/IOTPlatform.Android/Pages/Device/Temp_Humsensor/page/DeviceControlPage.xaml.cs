using IOTPlatform.CustomView;
using IOTPlatform.Helper;
using IOTPlatform.Model;
using IOTPlatform.Platforms.Android.Services.NoticeService;
using IOTPlatform.ViewModels.Device.ShuifeiJi.Page;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
    }
}
