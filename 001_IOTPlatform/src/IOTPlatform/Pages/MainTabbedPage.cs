/*
 * Main tab container with the navigation bar hidden, showing the home, map, message and user tabs
 * in that order.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Children.Add(new HomePage());
            Children.Add(new MapPage());
            Children.Add(new MessagePage());
            Children.Add(new UserPage());
        }
    }
}
