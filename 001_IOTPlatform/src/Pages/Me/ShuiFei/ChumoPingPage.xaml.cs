/*
 * Shows a list of devices of type 54 fetched from the API and reloads it whenever the page appears
 * again after having disappeared. OnAppearing calls RequestDevices only while m_dataLoad is 0, and
 * OnDisappearing resets that flag. RequestDevices rebuilds m_devices from the response and binds a
 * copy of it to lv_trigger. Selecting a row opens ChumoPingPLCPage for that device, and the image
 * button opens AddTriggerPage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IOTPlatform;
using IOTPlatform.Model;
using IOTPlatform.Views;
using IOTPlatform.DataLogic;
using zaldeVia.Services;

using Iiot.Api;
using Iiot.Api.Models;
using System.Collections.Generic;

using StackLayout = Xamarin.Forms.StackLayout;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChumoPingPage : ContentPage
    {
        /// <summary>
        /// Each RequestDevices call clears and refills this list; the list view is given a copy,
        /// not this instance.
        /// </summary>
        List<DeviceListItemModel> m_devices = new List<DeviceListItemModel>();

        public ChumoPingPage()
        {
            InitializeComponent();
        }

        int m_dataLoad;
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set to 1 only after the request has finished.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDevices(string.Format("TypeId={0}", 54));
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
           
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resetting here means coming back to this page, for example from ChumoPingPLCPage,
            // loads the devices again.
            Thread.VolatileWrite(ref m_dataLoad, 0);
           
        }

        bool m_disposed;
        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Once set, later back taps do nothing, so a double tap cannot pop two pages.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
     

        private async Task RequestDevices(string condition)
        {          
            m_devices.Clear();

            try
            {
                ArrayResult<DeviceBrif> arrayResult = await ApiClient.GetInstance().GetDevicesStatusAsync(condition);
                // When the array is empty, m_devices is already cleared but the list view keeps
                // its previous ItemsSource.
                if (arrayResult.Status == 0 && arrayResult.Result != null)
                {
                    if (arrayResult.Result.Length > 0)
                    {
                        foreach (DeviceBrif dev in arrayResult.Result)
                        {
                            DateTime DT;
                            // Time is reformatted as yyyy-MM-dd HH:mm:ss when it parses, otherwise
                            // the fixed fallback string is used. IsOnline is the inverse of
                            // OffAlm, and a null or empty Image becomes an empty string.
                            m_devices.Add(new DeviceListItemModel()
                            {
                                Id = dev.Id,
                                ComCode = dev.ComCode,
                                Name = dev.Name,
                                TypeId = dev.TypeId,
                                DeviceType = dev.DeviceType,
                                LastDate = DateTime.TryParse(dev.Time, out DT) ? DT.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !dev.OffAlm,
                                VideoId = dev.VideoId,
                                DevImage = string.IsNullOrEmpty(dev.Image)?string.Empty:dev.Image,
                            });
                        }

                        lv_trigger.ItemsSource = new List<DeviceListItemModel>(m_devices);
                    }
                }
                else
                {
                    // Status -2 is treated as an expired login: after the alert, the cached login
                    // flag is cleared and navigation returns to the root page, without showing the
                    // toast.
                    if (arrayResult.Status == -2)
                    {
                        await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        CommonCache.GetInstance().Islogin = false;
                        await this.Navigation.PopToRootAsync();
                        return;
                    }

                    DependencyService.Get<IMessage>().ShortAlert(arrayResult.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the call or the mapping shows a network-error toast and
                // leaves the list view's items unchanged.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as DeviceListItemModel;
            if (item != null)
            {
                Navigation.PushAsync(new ChumoPingPLCPage(item.Id,item.Name));
            }
            // Clearing the selection lets the same row be tapped again. It raises this handler
            // once more with a null item, which the check above skips.
            lv_trigger.SelectedItem = null;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddTriggerPage());
        }
    }
}
