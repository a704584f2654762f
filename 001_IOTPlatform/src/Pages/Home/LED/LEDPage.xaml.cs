/*
 * Lists LED devices for a selected device group and lets the user browse the group tree in an
 * overlay, open a device, add one, or toggle a device's show-name flag. On appearing,
 * InitalizeAsync loads the group tree into m_root and selects it. It then calls DealwithData with
 * a group-path prefix filter to fill the device list. m_current is the shared state: the overlay
 * handlers move it up and down the tree, and its Path drives every device query. Switching the
 * show-name flag goes through the API first, and the on-screen switch changes only after the
 * server accepts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Root of the group tree built from the API result, or an empty DevGroup when the request
        /// fails with an ordinary error status or throws.
        /// </summary>
        private DevGroup m_root;
        /// <summary>
        /// Selected group. Its Path builds the device filter and its Children feed the overlay
        /// list.
        /// </summary>
        private DevGroup m_current;
        /// <summary>
        /// Set by the first back tap so that repeated taps pop only one page.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Load flag used as 0 or 1 through volatile reads and writes. 0 means the data must be
        /// loaded on the next appearance.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// Forces a reload on the next appearance even when the load flag is 1. It is cleared once
        /// that load finishes.
        /// </summary>
        public bool IsDataReUpdate { get; set; } = false;

        public LEDPage()
        {
            InitializeComponent();
            // Alpha 0.7 on black makes the overlay background a semi-transparent dimming layer.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }
      
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnDisappearing resets the flag to 0, so every return to this page reloads the groups
            // and devices.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate == true)
            {
                await InitalizeAsync();
                // The flag is set only after the awaited load completes.
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        /// <summary>
        /// Status 0 builds the tree from the result, -2 pops to the navigation root, and any other
        /// status falls back to an empty group. Both paths that reach the end hide the loading
        /// indicator.
        /// </summary>
        public async Task InitalizeAsync()
        {
            try
            {
                var rqstGroup = await Iiot.Api.ApiClient.GetInstance().GetDeviceGroupAsync();
                if (rqstGroup.Status == 0)
                {
                    m_root = new DevGroup(rqstGroup.Result);
                }
                else if (rqstGroup.Status == -2)
                {
                    ResultTokenInvalid();
                }
                else
                {
                    m_root = new DevGroup();
                }

                // SetCurrentGroup ignores null, so when m_root was never assigned, m_current keeps
                // its previous value.
                SetCurrentGroup(m_root);
                if (m_current != null)
                {
                    // Single quotes in the path are doubled and a % wildcard is appended for a
                    // prefix match. For example, Path a'b yields grouppath like'a''b%', which
                    // matches the group and every group path beginning with it.
                    await DealwithData($"grouppath like'{m_current.Path?.Replace("'", "''")}%'");
                }
            }
            catch (Exception)
            {
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            indicator.IsVisible = false;
            indicator.IsEnabled = false;
        }

        /// <summary>
        /// Besides storing the group, this updates the header label and hides the group-back button
        /// at the root.
        /// </summary>
        private void SetCurrentGroup(DevGroup group)
        {
            if (group == null)
            {
                return;
            }

            m_current = group;
            lblParentGroup.Text = m_current.Name;
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        /// <summary>
        /// Requests page 1 with up to 1000 rows matching the where text and maps each row to a list
        /// item. For a status other than 0 or -2 it returns early, leaving the current list
        /// untouched. After status -2 or an exception, the list is replaced with whatever was
        /// collected so far.
        /// </summary>
        private async Task DealwithData(string where)
        {
            List<LEDLisrtItemModel> cellTems = new List<LEDLisrtItemModel>();
            try
            {

            
            var rqstLED = await Iiot.Api.ApiClient.GetInstance().GetLEDPageAsync(1, 1000, where);
            if (rqstLED.Status == 0)
            {
                int count = 0;
                if (rqstLED.Result != null)
                {
                    foreach (var dev in rqstLED.Result)
                    {
                        // An empty or null image becomes an empty string. An unparseable
                        // CreatedTime shows the fixed text 1975-01-01 00:00:00, and IsOnline is
                        // the inverse of OffAlm.
                        cellTems.Add(new LEDLisrtItemModel
                        {
                            Id = dev.Id,
                            ComCode = dev.ComCode,
                            Name = dev.Name,
                            DevImage = string.IsNullOrEmpty(dev.Image) ? string.Empty : dev.Image,
                            LastDate = DateTime.TryParse(dev.CreatedTime, out DateTime lastTime) ? lastTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            IsOnline = !dev.OffAlm,
                            ShowName = dev.ShowName,
                            Brightness = dev.Brightness,
                            SwitchTime = dev.SwitchTime,
                            RegionCount = dev.RegionCount,
                            ShowTime = dev.ShowTime
                        });

                        if (!dev.OffAlm)
                        {
                            count++;
                        }
                    }
                }
            }
            else if (rqstLED.Status == -2)
            {
                ResultTokenInvalid();
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert(rqstLED.Msg);
                return;
            }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Each row is given 64 units, so the list is sized to show every item; 10 devices give
            // a height of 640.
            lvwDevices.HeightRequest = cellTems.Count * 64;
            lvwDevices.ItemsSource = cellTems;
        }

        private void ResultTokenInvalid()
        {
            // The pop is started without being awaited, so the caller continues immediately.
            Navigation.PopToRootAsync();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock together with m_disposed lets only the first tap pop the page.
            lock (this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void DeviceImage_Tapped(object sender, EventArgs e)
        {

        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is LEDLisrtItemModel cellItem)
            {
                Navigation.PushAsync(new LEDInfoPage(cellItem.Id, cellItem.Name));
            }

            // Clearing the selection lets the same row be tapped again. The resulting
            // null-selection event fails the type test and does nothing else.
            lvwDevices.SelectedItem = null;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // All three overlay layers are hidden together to close the group picker.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            // Reloads the devices for the group already selected in the overlay, then closes the
            // overlay.
            if (m_current != null)
            {
                await DealwithData($"grouppath like'{m_current.Path?.Replace("'", "''")}%'");
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                if (m_current.IsRoot == false)
                {
                    // After moving to the parent, m_current.Children is the parent's child list,
                    // so the overlay shows the level above.
                    SetCurrentGroup(m_current.Parent);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        private void AddLED_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PostLEDPage(this));
        }

        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            // Drills into the tapped group row, found through its binding context, without
            // reloading devices. The overlay shows that group's children.
            if (sender is StackLayout st)
            {
                if (st.BindingContext is DevGroup data)
                {
                    if (m_current == null)
                        return;

                    SetCurrentGroup(data);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is Label lbl)
            {
                if (lbl.BindingContext is DevGroup data)
                {
                    if (m_current == null)
                        return;

                    // Selecting by name closes the overlay first and then loads that group's
                    // devices.
                    SetCurrentGroup(data);
                    bgStack.IsVisible = false;
                    groupStack.IsVisible = false;
                    groupView.IsVisible = false;
                    await DealwithData($"grouppath like'{m_current.Path?.Replace("'", "''")}%'");
                }
            }
        }

        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {

            // Opening the picker always resets the selection to the root. The list is bound only
            // when the root has children.
            bgStack.IsVisible = true;
            groupStack.IsVisible = true;
            groupView.IsVisible = true;
            SetCurrentGroup(m_root);
            if (m_current != null && m_current.Children != null)
            {
                GroupListView.ItemsSource = m_current.Children;
            }
                
        }

        private async void SwitchName_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 get an alert and no request is made.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is AbsoluteLayout alh)
            {
                if (alh.BindingContext is LEDLisrtItemModel d)
                {
                    // The row template must hold the Switch at child index 0 and the
                    // ActivityIndicator at index 1, otherwise the type tests fail and the tap does
                    // nothing.
                    var swBooleanValue = alh.Children[0];
                    if (swBooleanValue is Switch swDevicesSwitch)
                    {
                        var Switchindicators = alh.Children[1];
                        if (Switchindicators is ActivityIndicator indicator)
                        {
                            // A running indicator serves as the per-row busy flag, blocking a
                            // second request while one is in flight.
                            if (indicator.IsRunning)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            try
                            {
                                indicator.IsRunning = true;
                                indicator.IsVisible = true;
                                // Sends the intended new state, the inverse of the current toggle.
                                // The switch is flipped only after status 0, so the switch shows
                                // the state the server accepted.
                                var rqst = await Iiot.Api.ApiClient.GetInstance().ModifyLEDShowNameAsync(d.Id, !swDevicesSwitch.IsToggled);
                                if (rqst.Status == 0)
                                {
                                    swDevicesSwitch.IsToggled = !swDevicesSwitch.IsToggled;
                                    if (swDevicesSwitch.IsToggled)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("显示");
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("不显示");
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ShortAlert(rqst.Msg);
                                }
                                // The indicator is reset after both success and error statuses,
                                // and again in the catch block when the request throws.
                                indicator.IsRunning = false;
                                indicator.IsVisible = false;
                            }
                            catch (Exception)
                            {
                                indicator.IsRunning = false;
                                indicator.IsVisible = false;
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                }
            }
        }
    }
}
