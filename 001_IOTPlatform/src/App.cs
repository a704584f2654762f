/*
 * Chooses the startup page from the stored token. An empty token shows the login page inside
 * navigation; otherwise the tabbed main page opens and the hub is started.
 */
using Xamarin.Forms;
using IOTPlatform.Pages;

namespace IOTPlatform
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            if (string.IsNullOrEmpty(UserConfig.Token))
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                MainPage = new MainTabbedPage();
                // The returned task is discarded, so the constructor does not wait for the hub to
                // start.
                _ = new LoginPage().StartHubAsync();
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
