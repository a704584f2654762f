/*
 * Shows the sub-devices registered under one gateway, lets the user add a sub-device through a
 * popup form, and lets the user delete sub-devices. On first appearance it loads data in a fixed
 * order: protocols, then device types, then the templates for the chosen type and protocol, then
 * the device list. This order matters because templates can only be requested once both a protocol
 * and a device type are selected. The current protocol, device type and template are held in
 * fields. Picker handlers change these fields, and the confirm handler reads them to build the new
 * device. One list view is shared as the picker for protocols, device types and templates, and its
 * tap handler branches on the type of the tapped item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySubDevicesPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set when the page starts leaving, so that repeated back taps or presses do not pop the
        /// page a second time.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Stays 0 until every startup request has finished, then becomes 1. Because it is only set
        /// after the last await, a reappearance before loading ends starts the loading sequence
        /// again.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Server-side device id, passed to the list, add and other gateway calls.
        /// </summary>
        private int m_deviceId = -1;
        private readonly ObservableCollection<DeviceListItemModel> m_devicesList= new ObservableCollection<DeviceListItemModel>();
        private List<DeviceType> m_deviceTypeModels = new List<DeviceType>();
        private readonly ConcurrentDictionary<int, BaseDeviceList> m_dictionary =
            new ConcurrentDictionary<int, BaseDeviceList>();
        /// <summary>
        /// Current device type; it and the template field are sent with a new device.
        /// </summary>
        private DeviceType m_currentDevType = null;
        /// <summary>
        /// Replaced on each template request; it always belongs to the current device type and
        /// protocol.
        /// </summary>
        private List<DataTempletBrif> m_templetDatas = new List<DataTempletBrif>();
        private DataTempletBrif m_currentTemplate = null;
        private List<Protocol> m_protocols = new List<Protocol>();
        /// <summary>
        /// Chosen protocol; its Name is sent when requesting templates and its Description is shown
        /// in the entry.
        /// </summary>
        private Protocol m_currentProtocol = null;
        /// <summary>
        /// Gateway whose Mac filters the listed devices and becomes the Gateway of each added
        /// device.
        /// </summary>
        private SFJGatewayModel m_currentGateway = null;
        public GatewaySubDevicesPage(int devId,SFJGatewayModel model)
        {
            InitializeComponent();
            // Dim layer behind the popups: black with alpha 0.7.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            m_currentGateway = model;
            entry_mac.Text = model.Mac;
            entry_name.Text = model.Name;
        }

        public bool IsDataReUpdate { set; get; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestProtocolsData();
                await RequestDeviceTypeData();
                await ReRequestUpdateViews(false);

                await RequestDevices();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// Replaces the type list with the server result. With more than one type, the second is
        /// preselected: for types [A, B, C] the default is B. With exactly one type, that one is
        /// used. On any failure, the loading indicator is hidden and a network alert is shown.
        /// </summary>
        private async Task RequestDeviceTypeData()
        {
            try
            {
                m_deviceTypeModels.Clear();
                ArrayResult<DeviceType> models = await ApiClient.GetInstance()
                    .GetIotDeviceTypeAsync();
                if (models.Status == 0 && null != models.Result)
                {
                    m_deviceTypeModels =
                        models.Result.ToList();
                    if (m_deviceTypeModels.Count > 1)
                    {
                        m_currentDevType = m_deviceTypeModels[1];
                    }
                    else
                    {
                        m_currentDevType = m_deviceTypeModels[0];
                    }
                    
                }
            }
            catch (Exception)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert(
                    "您的网络信号弱或网络异常");
                return;
            }

            indicator.IsVisible = false;
            indicator.IsRunning = false;
        }
        /// <summary>
        /// Requests page 1 with up to 1000 entries and an empty filter for this gateway's MAC, then
        /// shows them sorted by OrderNo. Order numbers 3, 1, 2 are displayed as 1, 2, 3.
        /// </summary>
        private async Task RequestDevices()
        {
            try
            {
                //,执行webservice动作
                PageResult<SFJDeviceBrif> gateways =
                    await ApiClient.GetInstance()
                        .GetWaterFertilizerGatewayDevicesAsync(m_deviceId, m_currentGateway.Mac,1, 1000, "");
                if (gateways.Status == 0 && null != gateways.Result)
                {
                    var devices = gateways.Result;
                   
                    if (null != m_dictionary.Keys)
                    {
                        var sortedDevices = devices.ToList();
                        sortedDevices.Sort((X, Y) =>
                        {
                            return X.OrderNo.CompareTo(Y.OrderNo);
                        });
                        
                        // Clearing ItemsSource before assigning the new list forces the list view
                        // to rebind.
                        lvw_devices.ItemsSource = null;
                        lvw_devices.ItemsSource = sortedDevices;
                       
                    }
                    else
                    {
                        lvw_devices.ItemsSource = null;
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert(
                    "您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Clears the template entry, then preselects the first returned template; an empty result
        /// leaves no template chosen. When bList is true, the shared picker is filled with the
        /// templates.
        /// </summary>
        private async Task RequestDeviceTempletsData(int devtypeId, string protocol, bool bList)
        {
            try
            {
                entry_templet.Text = "";
                m_templetDatas.Clear();
                ArrayResult<DataTempletBrif> models = await ApiClient.GetInstance()
                    .GetIotDeviceTypeTempletsAsync(devtypeId, protocol);
                if (models.Status == 0 && null != models.Result)
                {
                    m_templetDatas =
                        models.Result.ToList();
                    if (m_templetDatas.Count > 0)
                    {
                        m_currentTemplate = m_templetDatas[0];
                        entry_templet.Text = m_currentTemplate.Name;
                    }
                    else
                    {
                        m_currentTemplate = null;
                    }
                }

                if (bList)
                {
                    type_listview.ItemsSource = null;
                    type_listview.ItemsSource = m_templetDatas;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert(
                    "您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Selects the protocol whose upper-cased name is "TZ". If several match, the last one
        /// wins. If none match, the previous selection is kept, which is null on first load, and
        /// ReRequestUpdateViews then asks the user to choose a protocol.
        /// </summary>
        private async Task RequestProtocolsData()
        {
            try
            {
                m_protocols.Clear();
                ArrayResult<Protocol> models = await ApiClient.GetInstance()
                    .GetIotDeviceProtocolsAsync();
                if (models.Status == 0 && null != models.Result)
                {
                    m_protocols =
                        models.Result.ToList();
                    foreach (var st in m_protocols)
                    {
                        if (st.Name.ToUpper() == "TZ")
                        {
                            m_currentProtocol = st;
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert(
                    "您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Tapping the dim background closes both the add popup and the picker.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            device_popview.IsVisible = false;

            typeGroupStack.IsVisible = false;
            type_listview.IsVisible = false;
        }

        /// <summary>
        /// The lock and flag make PopAsync run only once, even when taps arrive quickly.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// After the first press, later presses return true, so the system does not navigate back
        /// again.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// Opens a blank add form and refreshes the protocol, type and template fields for the
        /// current selection.
        /// </summary>
        private async void AddDevices_Tapped(object sender, EventArgs e)
        {
            ShowPopAddDevice(true);
            await ReRequestUpdateViews(false);
        }
        /// <summary>
        /// Checks the protocol first and the device type second. It alerts and stops at the first
        /// one that is missing, so templates are only fetched when both are set.
        /// </summary>
        private async Task ReRequestUpdateViews(bool bList)
        {
            if (null != m_currentProtocol)
            {
                entry_protocol.Text = m_currentProtocol.Description;
            }
            else
            {
                entry_protocol.Text = "";
                DependencyService.Get<IMessage>().ShortAlert("请选择协议");
                return;
            }
            if (null != m_currentDevType)
            {
                entry_type.Text = m_currentDevType.Name;
            }
            else
            {
                entry_type.Text = "";
                DependencyService.Get<IMessage>().ShortAlert("请选择设备类型");
                return;
            }
            await RequestDeviceTempletsData(m_currentDevType.Id, m_currentProtocol.Name, bList);

        }

        /// <summary>
        /// Showing the form also clears the name and MAC inputs, so a reopened form always starts
        /// empty.
        /// </summary>
        private void ShowPopAddDevice(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            device_popview.IsVisible = bShow;
            if (bShow)
            {
                device_name.Text = "";
                device_mac.Text = "";
            }
        }
        /// <summary>
        /// Opens the shared picker together with the dim layer; callers set its ItemsSource
        /// afterward.
        /// </summary>
        private void ShowPopDeviceTypeList(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            typeGroupStack.IsVisible = bShow;
            type_listview.IsVisible = bShow;
        }
        /// <summary>
        /// One list serves three pickers, so the item type decides which selection changes.
        /// Choosing a device type or a protocol fetches templates again, which resets the template
        /// to the first one in the new list. Choosing a template only records it.
        /// </summary>
        private async void type_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            typeGroupStack.IsVisible = false;
            type_listview.IsVisible = false;
            if (e.Item is DeviceType type)
            {
                m_currentDevType = type;
                entry_type.Text = m_currentDevType.Name;
                await ReRequestUpdateViews(false);
                return;
            }
            else if (e.Item is DataTempletBrif DataTempletBrif)
            {
                m_currentTemplate = DataTempletBrif;
                entry_templet.Text = m_currentTemplate.Name;
            }
            else if (e.Item is Protocol protocol)
            {
                m_currentProtocol = protocol;
                entry_protocol.Text = m_currentProtocol.Description;
                await ReRequestUpdateViews(false);
            }
        }
       
        /// <summary>
        /// The keyboard is hidden because this entry only opens the picker and is not used for
        /// typing.
        /// </summary>
        private void Protocol_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopDeviceTypeList(true);
            type_listview.ItemsSource = null;
            type_listview.ItemsSource = m_protocols;
        }

        private void Type_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopDeviceTypeList(true);
            type_listview.ItemsSource = null;
            type_listview.ItemsSource = m_deviceTypeModels;
        }

        /// <summary>
        /// Templates are fetched fresh on each open, with bList true so that they fill the picker.
        /// </summary>
        private async void Templet_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopDeviceTypeList(true);
            await ReRequestUpdateViews(true);
        }

        /// <summary>
        /// The popup closes before validation, so after an input error the user must reopen the
        /// form, and its fields are then cleared. The checks run in order: name, MAC, type,
        /// protocol, template.
        /// </summary>
        private async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            ShowPopAddDevice(false);
            string deviceName = device_name.Text;
            if (string.IsNullOrEmpty(deviceName))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备名称输入有误，请重新输入");
                return;
            }

            string deviceMac = device_mac.Text;
            if (string.IsNullOrEmpty(deviceMac))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备MAC输入有误，请重新输入");
                return;
            }

            if (null == m_currentDevType)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备类型有误，请重新选择");
                return;
            }

            if (null == m_currentProtocol)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备协议有误，请重新选择");
                return;
            }

            if (null == m_currentTemplate)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备模板有误，请重新选择");
                return;
            }
            // The new device is linked to this page's gateway by its MAC and carries the ids of
            // the selected type and template.
            SFJDeviceInput deviceInput =new SFJDeviceInput(){Gateway = m_currentGateway.Mac, Name = deviceName,Mac = deviceMac,TypeId = m_currentDevType.Id,TempletId = m_currentTemplate.Id};
            await RequestPostDevices(deviceInput);
        }
        /// <summary>
        /// On status 0 the list is reloaded so the new device appears. Otherwise the server's
        /// message is shown.
        /// </summary>
        private async Task RequestPostDevices(SFJDeviceInput deviceInput)
        {
            try
            {
                Result result =
                    await ApiClient.GetInstance().PostWaterFertilizerGatewayDeviceAsync(m_deviceId,deviceInput);
                if (result.Status == 0)
                {
                    ShowPopAddDevice(false);
                    await RequestDevices();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert(
                    "您的网络信号弱或网络异常");
            }
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPopAddDevice(false);
        }

        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            typeGroupStack.IsVisible = false;
            type_listview.IsVisible = false;
        }
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused before any confirmation is shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var button = sender as ImageButton;
            // The ViewCell is reached two parents up from the button. This relies on the item
            // template nesting the button exactly two levels inside the cell.
            ViewCell cell = (ViewCell)button.Parent.Parent;
            if (null != cell)
            {
                var device = cell.BindingContext as SFJDeviceBrif;
                if (await DisplayAlert(string.Empty, "是否要删除设备?", "是", "否"))
                {
                    try
                    {
                        Result result =
                            await ApiClient.GetInstance().DeleteDevicesAsync(device.Id);
                        if (result.Status == 0)
                        {
                            // The list is reloaded from the server, not edited locally, so its
                            // order stays consistent with OrderNo.
                            await RequestDevices();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                        }
                    }
                    catch
                    {
                        DependencyService.Get<IMessage>().ShortAlert(
                            "您的网络信号弱或网络异常");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the valves page for the tapped sub-device, passing the device summary from the
        /// list.
        /// </summary>
        private void lvw_devices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is SFJDeviceBrif devItem)
            {
                Navigation.PushAsync(new GatewaySubDeviceValvesPage(devItem));
            }
        }
    }
}
