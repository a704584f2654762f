/*
 * Handles the device list page's back button and adds a device from a scanned code. Picking a
 * parent item in the data-type list sends the stored scan result to the server as a new device
 * under that parent. The page then re-fetches the device list to see whether the new id is there.
 * If it is, the page caches the device in CommonCache and opens DevicePage; if not, it shows a
 * short toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;

namespace IOTPlatform.Pages
{
    public partial class DevicesPage : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            // Only the first back press reaches the base handler. After m_disposed is set, every
            // later press returns true, which consumes it.
            lock (this) {
                if (m_disposed) {
                    return true;
                }

                m_disposed = true;
            }

            return base.OnBackButtonPressed();
        }

        private async void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Console.WriteLine(e);
            UpdateDataTypeView(false);

            DeviceListItemModel device = e.SelectedItem as DeviceListItemModel;
            // The selected item's Id becomes the parent id for the scanned device.
            await RequestScanDevice(Convert.ToInt32(device.Id));
        }

        /// <summary>
        /// 扫码添加设备
        /// </summary>
        private async Task RequestScanDevice(int parentId)
        {
            try
            {
                // Nothing is sent when no code has been scanned yet.
                if (m_scanResult == null || m_scanResult.Length == 0)
                {
                    return;
                }

                // The scan code layout is three digits of type id, eight characters of device
                // number, then two characters of communication method.
                int typeId = Convert.ToInt32(m_scanResult.Substring(0, 3));
                string numbers = m_scanResult.Substring(3, 8);
                // Adds a dash after every pair: "12345678" becomes "12-34-56-78". The limit is
                // rechecked on each pass, so the loop adds exactly three dashes.
                for (int i = 2; i < numbers.Length - 1; i += 3)
                {
                    numbers = numbers.Insert(i, "-");
                }
                string ComCode = m_scanResult.Substring(11, 2);//通信方式
                var results = await ApiClient.GetInstance().ScanAddDevicesAsync(numbers, typeId, ComCode, parentId, m_current.Name, m_current.Path);
                if (results.Status == 0)
                {
                    var device = results.Result;
                    // The cache is filled and the device page opened only when the returned id is
                    // found in the device list.
                    if (await CheckDeviceDataById(device.Id))
                    {
                        DataLogic.CommonCache.GetInstance().DeviceId = device.Id;
                        DataLogic.CommonCache.GetInstance().DeviceName = device.Name;
                        DataLogic.CommonCache.GetInstance().DeviceCode = device.ComCode;
                        DataLogic.CommonCache.GetInstance().VideoId = device.VideoId;
                        // IsScan is cleared only for type 0 and left unchanged for other types.
                        if (device.TypeId == 0)
                        {
                            DataLogic.CommonCache.GetInstance().IsScan = false;
                        }
                        await Navigation.PushAsync(new DevicePage());
                    }
                    else { 
                        DependencyService.Get<IMessage>().ShortAlert("设备添加成功");
                    }
                }
                else
                {
                    await DisplayAlert(results.Msg, "","确定");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常！");
            }
        }

        /// <summary>
        /// 检查设备列表获取是否存在当前扫码设备
        /// </summary>
        public async Task<bool> CheckDeviceDataById(int scanId)
        {
            try
            {
                // "1=1" is passed as the query argument. The returned list is searched one item at
                // a time for a matching id.
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync("1=1");
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (var item in result.Result)
                        {
                            if (item.Id == scanId)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Returns false when the id is not found, the list is null, the status is non-zero, or
            // the call throws.
            return false;
        }

    }
}
