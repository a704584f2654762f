using FFImageLoading.Forms;
using IOTPlatform.Model;
using IOTPlatform.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
    }
}
