using IOTPlatform.Models.Device.ShuifeiJi;
using IOTPlatform.Models.Device.ShuifeiJi.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.page;
using IOTPlatform.Services;
using IOTPlatform.Services.Net;
using IOTPlatform.Utils;
using IOTPlatform.ViewModels;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using IOTPlatform.Models;
using System.Linq.Expressions;
using IOTPlatform.Utils.Extendsions.Debug;
using IOTPlatform.IService;
using IOTPlatform.IService.Device;

namespace IOTPlatform.Pages.Device.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// 数据统计
    /// </summary>
    public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
    {
    }
}
