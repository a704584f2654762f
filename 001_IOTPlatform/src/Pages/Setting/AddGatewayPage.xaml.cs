/*
 * Registers a new gateway under a device. Each time the page appears it fetches the unlinked
 * screen gateways from the API, selects the first one by default and shows its MAC and offline
 * limit. Three picker entries share one popup list; a mode field records which list is open so the
 * selection handler knows where to store the chosen item. Saving checks the name, gateway, link
 * mode, serial port (only for link mode Id 0) and gateway type, then posts an SFJGateway. On
 * success it flags the parent for reload and pops the page.
 */
using System;
using System.Collections.Generic;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using zaldeVia.Services;
using Iiot.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static IOTPlatform.Common.ComConstants;

namespace IOTPlatform.Pages.Setting
{
    /// <summary>
    /// 水肥机新增网关类
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGatewayPage : ContentPage
    {
        /// <summary>
        /// Device the new gateway is added under; passed to AddWaterFertilizerGatewayAsync on save.
        /// </summary>
        int m_deviceId;

        /// <summary>
        /// Chosen link mode; Id 0 means serial, which shows the port row and makes a valid port
        /// number required on save.
        /// </summary>
        ConditionName m_selStatus;  // 与触摸屏通讯方式
        /// <summary>
        /// Receives IsDataReUpdate = true after a successful add.
        /// </summary>
        IDataUpdatable m_parentReload;
        ConditionName m_gatewayType; // 网关类别

        /// <summary>
        /// Cleared and refilled on every fetch, and bound directly as the MAC picker's ItemsSource.
        /// </summary>
        List<SFJGatewayBrif> m_gatewayBrif = new List<SFJGatewayBrif>();

        /// <summary>
        /// Set in Type_Focused and read in ConditionListview_ItemSelected to decide which field a
        /// picked ConditionName fills.
        /// </summary>
        ComConstants.SFJGatwayConditionType b_gateway_type;
        
        /// <summary>
        /// Gateway whose Mac and OfflineLimit go into the saved SFJGateway; null until a fetch
        /// returns items or the user picks one.
        /// </summary>
        SFJGatewayBrif m_selGatewayBrif;

        public AddGatewayPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_parentReload = dataUpdatable;
            m_deviceId = devId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so coming back to this page refetches the list and
            // reselects its first item when it is not empty.
            await RequestUnlinkedScreenGatewayData();
        }

        // 查询未授权的所有触摸屏
        public async System.Threading.Tasks.Task RequestUnlinkedScreenGatewayData()
        {
            try
            {
                // Cleared before the request so repeated fetches don't duplicate entries; if the
                // request fails the list stays empty.
                m_gatewayBrif.Clear();

                var internalSensors = await ApiClient.GetInstance().GetWaterFertilizerGatewayUnlinkedScreenAsync();
                // Status 0 means success; any other status shows the server's Msg instead.
                if (internalSensors.Status == 0)
                {
                    var sensors = internalSensors.Result;
                    if (sensors != null)
                    {
                        m_gatewayBrif.AddRange(sensors);
                        // Preselecting the first gateway lets the user save without ever opening
                        // the MAC picker.
                        if (m_gatewayBrif.Count >0)
                        {
                            m_selGatewayBrif = m_gatewayBrif[0];
                            UpdateGatewayInfo();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(internalSensors.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, including ones not caused by the network, ends up as this network
                // warning.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void UpdateGatewayInfo()
        {
            if (m_selGatewayBrif != null)
            {
                entry_mac.Text = m_selGatewayBrif.Mac;
                // Display only: save sends the selected gateway's OfflineLimit, not the text of
                // this entry.
                entry_offline.Text = m_selGatewayBrif.OfflineLimit.ToString();
            }
            else
            {
                entry_mac.Text = "";
                entry_offline.Text = "";
            }
        }

        // 返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Only restyles the tapped label as a blue underlined link; it does nothing else.
        /// </summary>
        private void NowWater_Tapped(object sender, EventArgs e)
        {
            Label label = sender as Label;
            if (label != null)
            {
                label.TextColor = Color.Blue;
                label.TextDecorations = TextDecorations.Underline;
            }
        }

        // 保存
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块名称输入有误，请重新输入");
                return;
            }

            if (m_selGatewayBrif == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("网关Mac选择有误，请重新选择");
                return;
            }

            // Stays 0 unless the link mode is serial (Id 0).
            int serialPort = 0;
            if (m_selStatus == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择链接方式");
                return;
            }

            if(m_selStatus.Id == 0)
            {
                var str_port = entry_port.Text;
                // The port text must pass BitUtils.IsVoildInt before Convert.ToInt32 runs.
                if (!string.IsNullOrEmpty(str_port) && BitUtils.IsVoildInt(str_port))
                {
                    serialPort = Convert.ToInt32(str_port);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("本地串口号输入有误，请重新输入正整数");
                    return;
                }
            }

            int deviceType = 0;
            if (m_gatewayType == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择网关类别");
                return;
            }

            // entry_gateway_type.Text and m_gatewayType are set together when a type is picked, so
            // both are normally filled.
            if (!string.IsNullOrEmpty(entry_gateway_type.Text))
            {
                deviceType = Convert.ToInt32(m_gatewayType.Id);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("网关类别配置有误，请重新配置");
                return;
            }

            // Name comes from the form; Mac and OfflineLimit come from the selected gateway brief.
            var doConfig = new SFJGateway()
            {
                Name = name,     // 网关名称
                Mac = m_selGatewayBrif.Mac,          // 网关Mac
                LinkMode = m_selStatus.Id,     // 与触摸屏通讯
                SerialPort = serialPort,   // 本地串口号
                OfflineLimit = m_selGatewayBrif.OfflineLimit, // 超时
                Category = deviceType, // 网关类别
            };

            try
            {
                var ret = await ApiClient.GetInstance().AddWaterFertilizerGatewayAsync(m_deviceId, doConfig);
                if (ret.Status == 0)
                {
                    // Set before popping so the parent, which holds this flag, can tell that its
                    // data changed.
                    m_parentReload.IsDataReUpdate = true;

                    await Navigation.PopAsync();
                    // The success alert appears after the page has been popped.
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionPopView(false);
        }

        /// <summary>
        /// The backdrop, the list container and the group view are always shown or hidden together
        /// as one popup.
        /// </summary>
        void ShowConditionPopView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        // 控制类别下拉
        private void Type_Focused(object sender, FocusEventArgs e)
        {
            // 控制切换类别时不显示键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // The popup opens for any focused sender; only the three known entries change its
            // list.
            ShowConditionPopView(true);

            if (sender is CustomEntry entry)
            {
                if (entry == entry_gateway_type)
                {
                    condition_listview.ItemsSource = SFJ_Gateway_TypeList;
                    b_gateway_type = SFJGatwayConditionType.GatewayType;
                }
                else if (entry == entry_linktype)
                {
                    condition_listview.ItemsSource = SFJ_Gateway_LinkTypeList;
                    b_gateway_type = SFJGatwayConditionType.LinkType;
                }
                else if(entry == entry_mac)
                {
                    // The MAC picker shows the fetched gateways rather than a fixed constant list.
                    condition_listview.ItemsSource = m_gatewayBrif;
                    b_gateway_type = SFJGatwayConditionType.Gateway;
                }
            }
        }

        // 条件选择
        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup closes before the picked value is applied.
            ShowConditionPopView(false);

            // Type and link-mode lists hold ConditionName items and the MAC list holds
            // SFJGatewayBrif items, so the item's type decides which branch runs.
            if (e.SelectedItem is ConditionName conditionName)
            {
                switch (b_gateway_type)
                {
                    case SFJGatwayConditionType.GatewayType:
                       {
                            entry_gateway_type.Text = conditionName.Name;
                            m_gatewayType = conditionName;
                        }
                        break;
                    case SFJGatwayConditionType.LinkType:
                       {
                            entry_linktype.Text = conditionName.Name;
                            m_selStatus = conditionName;

                            // 如果串口那么显示本地串口号，如果网络那么隐藏
                            UpdateLocalPortView(m_selStatus);
                        }
                        break;
                }
            }
            else if(e.SelectedItem is SFJGatewayBrif gatewayBrif)
            {
                // Replaces the default first gateway and refreshes the MAC and offline fields.
                m_selGatewayBrif = gatewayBrif;

                UpdateGatewayInfo();
            }
        }

        void UpdateLocalPortView(ConditionName status)
        {
            // Id 0 (serial) shows the port row, which matches the port check in BtnSave_Click.
            if (status.Id == 0)
            {
                stack_port.IsVisible = true;
            }
            else
            {
                stack_port.IsVisible = false;
            }
        }
    }
}
