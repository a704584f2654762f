/*
 * Shows one water-fertilizer gateway bound to the given model and lets the user pick a link mode
 * or gateway category from a popup list, delete the gateway, or open its sub-device page. The
 * constructor maps the model's LinkMode and Category indices into the constant lists. A list
 * selection updates either the category or the link mode, depending on b_gateway_type. Choosing a
 * link mode also shows or hides the local port section. Deletion checks the user level, asks for
 * confirmation and calls the API; on success it sets the parent's IsDataReUpdate flag before
 * closing the page.
 */
using zaldeVia.Services;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using Iiot.Api;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayInfoPage : ContentPage
    {
        private int m_deviceId;
        private SFJGatewayModel m_currentModel;
        private ConditionName m_selStatus;
        IDataUpdatable m_parentReload;
        private ComConstants.SFJGatwayConditionType b_gateway_type;
        ConditionName m_gatewayType;
        public GatewayInfoPage(int devId, SFJGatewayModel model, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_parentReload = dataUpdatable;
            m_deviceId = devId;
            BindingContext = model;
            m_currentModel = model;
            // The list is indexed only when LinkMode is below its count; with LinkMode 2 and a
            // two-entry list, m_selStatus stays null and the port section keeps its XAML
            // visibility.
            if (ComConstants.SFJ_Gateway_LinkTypeList.Count > model.LinkMode)
            {
                m_selStatus = ComConstants.SFJ_Gateway_LinkTypeList[model.LinkMode];
                UpdateLocalPortView(m_selStatus);
            }

            // Same bounds check for Category; out of range leaves m_gatewayType null.
            if (ComConstants.SFJ_Gateway_TypeList.Count > model.Category)
            {
                m_gatewayType = ComConstants.SFJ_Gateway_TypeList[model.Category];
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void NowWater_Tapped(object sender, EventArgs e)
        {
            var label = sender as Label;
            if (label != null)
            {
                label.TextColor = Color.Blue;
                label.TextDecorations = TextDecorations.Underline;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionPopView(false);
        }

        /// <summary>
        /// The backdrop, list container and group view always change together, so the popup is
        /// never half shown.
        /// </summary>
        private void ShowConditionPopView(bool show)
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

        private void UpdateLocalPortView(ConditionName status)
        {
            // Link mode Id 0 shows the local port section; any other Id hides it.
            if (status.Id != 0)
            {
                stack_port.IsVisible = false;
            }
            else
            {
                stack_port.IsVisible = true;
            }
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup is closed first, so it hides even when the selection is not a
            // ConditionName.
            ShowConditionPopView(false);
            ConditionName model = e.SelectedItem as ConditionName;
            if (model != null)
            {
                // GatewayType stores the category and returns early; LinkType breaks out to the
                // shared link-mode update below; any other value drops the selection.
                switch (b_gateway_type)
                {
                    case ComConstants.SFJGatwayConditionType.GatewayType:
                        entry_gateway_type.Text = model.Name;
                        m_gatewayType = model;
                        return;
                    case ComConstants.SFJGatwayConditionType.LinkType:
                        break;
                    default:
                        return;
                }
                entry_linktype.Text = model.Name;
                m_selStatus = model;
                UpdateLocalPortView(m_selStatus);
            }
        }

        private async void Delete_Gateway_Tapped(object sender, EventArgs e)
        {
            // Users above level 3 are refused before any confirmation or network call.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                bool answer = await DisplayAlert(String.Empty, "是否要删除网关?", "是", "否");
                if (answer == false)
                {
                    return;
                }

                Result rs = await ApiClient.GetInstance().DeleteWaterFertilizerGatewayAsync(m_deviceId, m_currentModel.Id);
                if (rs.Status == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The flag is set before popping so the parent can tell that its data
                        // needs reloading.
                        m_parentReload.IsDataReUpdate = true;
                        Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    });
                    return;
                }
                else
                {
                    // On a non-zero status the page still closes and the server message is shown,
                    // but the parent is not flagged.
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert(rs.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the dialog or the API call ends up here and is reported as a
                // network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // The sub-device page gets the same device id and gateway model this page was opened
            // with.
            Navigation.PushAsync(new IOTPlatform.Pages.Device.ShuifeiJi.@set.GatewaySubDevicesPage(m_deviceId, m_currentModel));
        }
    }
}
