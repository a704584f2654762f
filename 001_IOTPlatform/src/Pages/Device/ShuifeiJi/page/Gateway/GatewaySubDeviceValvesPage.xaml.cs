/*
 * Shows the valve points of one water-fertilizer device in a list and lets the user rename a point
 * and set its flow through an overlay popup. OnAppearing loads the list through RequestDevices,
 * guarded by the m_dataLoad flag. The edit button opens the popup bound to the tapped point and
 * stores that point in m_currentValvePoint; confirming sends a PUT for it and then reloads the
 * list. The remove button deletes a device after a permission check and a confirmation, then
 * reloads. The toolbar back button and the hardware back key share m_disposed under a lock.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySubDeviceValvesPage : ContentPage, IDataUpdatable
    {
        // 是否已资源释放
        private bool m_disposed;

        // 设备列表类
        private ObservableCollection<DeviceListItemModel> m_devicesList = new ObservableCollection<DeviceListItemModel>();

        // 更新数据
        readonly ConcurrentDictionary<int, BaseDeviceList> m_dictionary = new ConcurrentDictionary<int, BaseDeviceList>();

        // 加载数据标记
        private int m_dataLoad;

        // 设备
        private int m_deviceId;

        /// <summary>
        /// Valve point picked by the last edit tap. It stays set after the popup closes, and
        /// Entry_Confirm_Clicked sends its Id.
        /// </summary>
        private SFJValvePoint m_currentValvePoint;

        public GatewaySubDeviceValvesPage(SFJDeviceBrif sFJDevice)
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            // Only the device Id is kept, and it is the key for each list request.
            m_deviceId = sFJDevice.Id;
            
        }

        /// <summary>
        /// Required by IDataUpdatable; no code in this page reads or sets it.
        /// </summary>
        public bool IsDataReUpdate { set; get; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // 请求列表设备
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDevices();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async System.Threading.Tasks.Task RequestDevices()
        {
            try
            {
                // A non-zero Status or a null Result leaves both the list and the busy indicator
                // unchanged.
                var rr = await ApiClient.GetInstance().GetWaterFertilizerDeviceValvePointsAsync(m_deviceId);
                if (rr.Status == 0 && rr.Result != null)
                {
                    // 数据重新更新
                    var list = rr.Result;                    

                    if (m_dictionary.Keys != null)
                    {
                        // Setting the source to null first makes the ListView rebuild its rows
                        // from the new list.
                        lvw_devices.ItemsSource = null;
                        lvw_devices.ItemsSource = list;
                    }
                    else
                    {
                        lvw_devices.ItemsSource = null;
                    }
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a network failure, hides the indicator and shows a short
                // network-error toast.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Tapping the dimmed background closes the popup, the same as Cancel.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            device_popview.IsVisible = false;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock on the page instance keeps the check and set of m_disposed atomic with
            // OnBackButtonPressed, so the page is popped at most once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    // After the first press, returning true marks the back press as handled, so
                    // later presses do nothing.
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        /// <summary>
        /// The background, group and popup views are always shown or hidden together.
        /// </summary>
        private void ShowPopAddDevice(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            device_popview.IsVisible = bShow;
        }
        
        private async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The popup closes before validation, so after a rejected entry the user must tap edit
            // again.
            ShowPopAddDevice(false);

            var name = device_name.Text;//设备名称
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备名称输入有误，请重新输入");
                return;
            }

            // device_flow holds the flow after the valve. Empty text is rejected, while text that
            // BitUtils.IsNumeric does not accept still goes through with a flow of 0.
            var mac = device_flow.Text;//阀后流量
            float flow = 0;
            if (string.IsNullOrEmpty(mac))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备MAC输入有误，请重新输入");
                return;
            }
            else if (BitUtils.IsNumeric(mac))
            {
                flow = Convert.ToSingle(mac);
            }

            // Only EditPoin_Tapped sets m_currentValvePoint, so this stops a confirm when no point
            // has been chosen.
            if (m_currentValvePoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请重新选择阀门测点");
                return;
            }

            var valvepoint = new SFJValvePointInput()
            {
                Name = name,
                Flow = flow
            };

            await RequestPostValvePoints(m_currentValvePoint.Id, valvepoint);
        }

        private async System.Threading.Tasks.Task RequestPostValvePoints(int devId, SFJValvePointInput valvepoint)
        {
            try
            {
                // On success the list is reloaded before the success toast; a non-zero status
                // shows the server's Msg instead.
                Result rr = await ApiClient.GetInstance().PutWaterFertilizerValvePointsAsync(devId, valvepoint);
                if (rr.Status == 0)
                {
                    ShowPopAddDevice(false);
                    await RequestDevices();
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(rr.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPopAddDevice(false);
        }

        private void EditPoin_Tapped(object sender, EventArgs e)
        {
            ShowPopAddDevice(true);
            // The popup opens even when the sender or its binding context is not a valve point,
            // and in that case m_currentValvePoint keeps its earlier value.
            var button = sender as ImageButton;
            if (button != null)
            {
                SFJValvePoint devs = button.BindingContext as SFJValvePoint;
                if (devs != null)
                {
                    m_currentValvePoint = devs;
                    device_popview.BindingContext = devs;
                }
            }
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Only users with Level 3 or lower may delete; the others get an alert and nothing is
            // sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                // 不是管理员
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The button's grandparent is taken as the ViewCell, and its binding context supplies
            // the Id to delete.
            var viewCell = (ViewCell)(sender as ImageButton).Parent.Parent;
            if (viewCell != null)
            {
                var device = viewCell.BindingContext as SFJDeviceBrif;
                bool bRes = await DisplayAlert(string.Empty, "是否要删除设备?", "是", "否");
                if (bRes)
                {
                    try
                    {
                        Result rr = await ApiClient.GetInstance().DeleteDevicesAsync(device.Id);
                        if (rr.Status == 0)
                        {
                            await RequestDevices();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert(rr.Msg);
                        }
                    }
                    catch
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
        }
    }
}
