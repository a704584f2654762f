using System.Net.Http;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using zxing = ZXing;
using ZXing.QrCode;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Constant;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Device.ShuifeiJi.group;
using IOTPlatform.Pages.Device.ShuifeiJi.group.GroupMemebr;
using GalaSoft.MvvmLight.Messaging;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms.Internals;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
    }
}
