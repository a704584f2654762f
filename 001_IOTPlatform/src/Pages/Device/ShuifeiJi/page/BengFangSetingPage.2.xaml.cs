using IOTPlatform.ViewModels.Device.ShuifeiJi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
    public partial class BengFangSetingPage : ContentPage
    {
    }
}
