using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
