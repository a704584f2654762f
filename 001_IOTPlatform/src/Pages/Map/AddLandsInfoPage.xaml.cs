/*
 * Collects a new land plot's details and submits them through the API client, using a device-group
 * tree fetched when the page appears. InitalizeAsync builds m_root from the API result, and
 * SetCurrentGroup keeps m_current and the group entry text in step. The group panel handlers move
 * m_current up, down or back to the root and refill GroupListView from its children. BtnSave_Click
 * sends the form fields, m_region, m_waterString and m_current.Id. On success it flags the caller
 * through IDataUpdatable and pops the page.
 */
using System;
using System.Collections.Generic;
using zaldeVia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using System.Threading.Tasks;
using IOTPlatform.DataLogic;
using Iiot.Api;
using System.Net.Http;
using IOTPlatform.Views;
using Iiot.Api.Models;
using Plugin.SimpleAudioPlayer;

namespace IOTPlatform.Pages.Map
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// 添加地块信息界面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandsInfoPage : ContentPage
    {
        /// <summary>
        /// Root of the group tree. It is replaced on every InitalizeAsync run, and is an empty
        /// group when the fetch fails.
        /// </summary>
        private DevGroup m_root;
        /// <summary>
        /// Group whose Id goes into the save request. Its Name is mirrored in group_entry by
        /// SetCurrentGroup.
        /// </summary>
        private DevGroup m_current;
        private readonly List<string> m_WeaerTypeMode = new List<string> { "漫灌", "轮灌", "滴灌" };
        private readonly string m_region = string.Empty; // 选择的地区
        /// <summary>
        /// Irrigation mode sent on save. It stays empty until PicMode_Toggled assigns it from the
        /// picker index.
        /// </summary>
        private string m_waterString = string.Empty;
        /// <summary>
        /// Caller notified on a successful save; only its IsDataReUpdate flag is set.
        /// </summary>
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// 页面构造
        /// </summary>
        /// <param name="region">区域</param>
        public AddLandsInfoPage(string region, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            // Alpha 0.7 makes the background layer a dimming overlay behind the group panel.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            // Only the land-name entry is wired here; its first edit enables the save button.
            lbllandName.TextChanged += EdtValue_TextChanged;
            WeaerType.ItemsSource = m_WeaerTypeMode;
            WeaerType.SelectedItem = m_WeaerTypeMode[0];
            m_region = region;
            m_parentReload = dataUpdatable;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            lbllandName.Focus();
            // This runs on every appearance, so the group tree is re-fetched and the selection
            // resets to the root each time.
            await InitalizeAsync();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <returns></returns>
        public async Task InitalizeAsync()
        {
            try
            {
                EntityResult<DeviceGroup> result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // Status 0 is treated as success; any other status yields an empty root rather
                // than an error.
                if (result.Status == 0)
                {
                    m_root = new DevGroup(result.Result);
                }
                else
                {
                    m_root = new DevGroup();
                }
                SetCurrentGroup(m_root);
            }
            catch (Exception)
            {
                // Unlike the status branches, this path does not call SetCurrentGroup, so
                // m_current keeps its previous value.
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Crop, area and soil type must be non-empty; the land name is not checked here.
                if (string.IsNullOrEmpty(lblcrop.Text) ||
                    string.IsNullOrEmpty(lblarea.Text) ||
                     string.IsNullOrEmpty(lblsoilType.Text))
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败");
                    return;
                }

                // Argument order is positional: name, crop, region, area, the literal "10", soil
                // type, irrigation mode, group id.
                Result result = await ApiClient.GetInstance().AddLandsAsync(
                    lbllandName.Text,
                    lblcrop.Text,
                    m_region,
                    lblarea.Text,
                     "10",
                    lblsoilType.Text,
                    m_waterString,
                    m_current.Id
                );

                if (result.Status == 0)
                {
                    // The success steps are marshalled to the UI thread because navigation and the
                    // alert touch the UI after an await.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The flag is set before popping, so the caller sees it when it reappears.
                        m_parentReload.IsDataReUpdate = true;
                        Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("添加成功");
                    });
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
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowDeviceGroupType(false);
        }

        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            ShowDeviceGroupType(true);
            // Opening the panel from this label always restarts browsing at the root.
            SetCurrentGroup(m_root);
            GroupListView.ItemsSource = m_current.Children;
        }

        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            // The tapped row's BindingContext is the child group; any other sender or context is
            // ignored.
            if (sender is StackLayout stack)
            {
                if (stack.BindingContext is DevGroup temp)
                {
                    // Drilling down changes m_current, and with it the pending save target and the
                    // entry text, even before a name is tapped.
                    SetCurrentGroup(temp);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }


        private void SetCurrentGroup(DevGroup group)
        {
            // A null group, such as a missing parent, leaves the current selection untouched.
            if (group == null)
            {
                return;
            }
            m_current = group;
            group_entry.Text = m_current.Name;
        }

        private void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is Label lbl)
            {
                if (lbl.BindingContext is DevGroup temp)
                {
                    // Tapping a name both selects the group and closes the panel.
                    SetCurrentGroup(temp);
                    ShowDeviceGroupType(false);
                }
            }
        }

        /// <summary>
        /// 显示设备分组列表
        /// </summary>
        private void ShowDeviceGroupType(bool bShow)
        {
            // The overlay, panel container and list view are always shown or hidden together.
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;

            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;

            }
        }

        private void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                ShowDeviceGroupType(false);
            }
        }

        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // Stops at the root; elsewhere this moves one level up and lists the parent's
            // children.
            if (m_current != null && m_current.IsRoot == false)
            {
                SetCurrentGroup(m_current.Parent);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// 输入框发送变化
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (btnSave.IsEnabled == false)
            {
                btnSave.IsEnabled = true;
            }
        }

        private void PicMode_Toggled(object sender, EventArgs e)
        {
            // Indexes match the order of m_WeaerTypeMode. Any other index, such as -1 with nothing
            // selected, leaves m_waterString unchanged.
            switch (WeaerType.SelectedIndex)
            {
                case 0:
                    m_waterString = "漫灌";
                    break;
                case 1:
                    m_waterString = "轮灌";
                    break;
                case 2:
                    m_waterString = "滴灌";
                    break;
            }
        }

        private void group_entry_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the group entry opens the picker at the root instead of editing text.
            if (sender is IOTPlatform.Views.CustomEntry)
            {
                ShowDeviceGroupType(true);
                SetCurrentGroup(m_root);
                GroupListView.ItemsSource = m_current.Children;
            }
            // The keyboard is hidden for every sender, since group_entry is chosen only from the
            // panel.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
    }
}
