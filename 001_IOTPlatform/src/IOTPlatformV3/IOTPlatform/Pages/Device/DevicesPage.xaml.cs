using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public partial class DevicesPage : ContentPage
    {
    }
}
