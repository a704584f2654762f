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
                MainPage = new LoginPagePopup();
            }
            else
            {
                MainPage = new MainPageTabbed();
                Services.SignalRService.OpenConnect();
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
