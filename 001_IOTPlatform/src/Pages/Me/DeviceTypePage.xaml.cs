/*
 * Loads the device types from the API the first time the page appears and binds them to the list
 * view, numbering each entry in load order. Selecting an entry opens DevicesPage for that type's
 * Id. The back button pops the page at most once, guarded by a lock and a flag.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceTypePage : ContentPage
	{
		private bool m_disposed;
		private int m_dataLoad;

		public DeviceTypePage ()
		{
			InitializeComponent ();
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			if (Thread.VolatileRead(ref m_dataLoad) == 0)
			{
				await UpdateDeviceType();
				// The flag is set even after a failed load, because the exception is caught
				// inside, so the load is not retried when the page appears again.
				Thread.VolatileWrite(ref m_dataLoad, 1);
			}

		}

		private async Task UpdateDeviceType()
		{
			try
			{
			ArrayResult<GroupsDeviceType> deviceTypeResult = await ApiClient.GetInstance().GetDeviceTypeAsync();
			// The indicator is hidden as soon as the call returns, whatever the status.
			indicator.IsRunning = false;
			indicator.IsVisible = false;
			if (deviceTypeResult.Status == 0)
			{
				List<DeviceTypeList> pageList = new List<DeviceTypeList>();
				if (deviceTypeResult.Result != null)
				{
					foreach (var item in deviceTypeResult.Result)
					{
						// Number starts at 0 and is never reset, so the first item gets 0, the
						// second 1, and so on.
						pageList.Add(new DeviceTypeList
						{
							Id = item.Id,
							Name = item.Name,
							DevImage = item.Image,
							DeviceType = item.Description,
							DeviceNumber = Number++
						});
					}

				}
				lvwDevices.ItemsSource = pageList;

			}
			}
			catch (Exception)
			{
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		private int Number;

		private void IbtnBack_Click(object sender, EventArgs e)
        {
			lock (this)
			{
				if (m_disposed)
				{
					return;
				}

				Navigation.PopAsync();
				// Repeated taps return early here instead of popping further pages.
				m_disposed = true;
			}
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceTypeList item = e.SelectedItem as DeviceTypeList;
            if (item != null)
            {
                Navigation.PushAsync(new DevicesPage(item.Id,true));
            }
            // Clearing raises ItemSelected again with null, which the null check ignores, and lets
            // the same row be picked again.
            lvwDevices.SelectedItem = null;
        }
    }
}
