/*
 * Defines a Xamarin.Forms content page marked for compiled XAML, whose parameterless constructor
 * runs no code of its own.
 */
using IOTPlatform.UserContent;
using IOTPlatform.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        public ManyHisDataPage()
        {
        }
    }
}
