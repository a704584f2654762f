/*
 * Shows a device's settings info page. Each time the page appears, it refreshes the address label
 * from the shared DeviceSetting instance. Tapping name, time or address pushes the matching edit
 * page, and back pops this page.
 */
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device.Setting;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetInfoPage : ContentPage
    {
        private int m_deviceId = 0;
        private string m_createdTime = string.Empty;


        public SetInfoPage(int deviceId,string createdTime)
        {
            this.InitializeComponent();

            m_deviceId = deviceId;
            m_createdTime = createdTime;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read here rather than in the constructor because OnAppearing runs again when a
            // pushed edit page is popped, so an address changed meanwhile is shown.
            lblSetAddress.Text = DeviceSetting.GetInstance().SetAddress;
        }

        //返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void SetName_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SetNameModifyPage());
        }
        private void SetTime_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SetTimeModifyPage());
        }
        private void SetAddress_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SetAddressModifyPage());
        }
    }
}
