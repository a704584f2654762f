/*
 * Sets up a Xamarin.Forms page whose title label shows the employee name from ObjSetting followed
 * by a fixed suffix.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Helpers.Utils;
using IOTPlatform.Modles;
using IOTPlatform.ViewModles.Views;
using static IOTPlatform.Modles.SocketModel;
using IOTPlatform.Pages.Device;
using IOTPlatform.Helpers;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net.Http;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        public BengFangKZPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates lblTitle from the XAML; before
            // that call the field is null.
            lblTitle.Text = ObjSetting.EmployeeName+"泵房控制器";


        }
    }
}
