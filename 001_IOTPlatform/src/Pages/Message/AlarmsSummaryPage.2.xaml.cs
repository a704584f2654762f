using IOTPlatform.ViewModels.Common;
using IOTPlatform.ViewModels.Message;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsSummaryPage : ContentPage
    {
    }
}
