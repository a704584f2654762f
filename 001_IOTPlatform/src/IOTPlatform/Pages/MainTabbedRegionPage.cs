/*
 * Region version of the main tabs without a map: region home, messages and user, with the
 * navigation bar hidden.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public class MainTabbedRegionPage : TabbedPage
    {
        public MainTabbedRegionPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Children.Add(new HomeRegionPage());
            Children.Add(new MessagePage());
            Children.Add(new UserPage());
        }
    }
}
