using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using IOTPlatform.Helpers;
using IOTPlatform.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.@set;
using IOTPlatform.Resources;
using IOTPlatform.Utils;
using Microcharts;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using System.Runtime.ExceptionServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage {
    }
}
