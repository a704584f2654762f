using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Model;
using IOTPlatform.Assist;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChuShuiGuanPage : ContentPage
    {
        
    }
}
