/*
 * The page fetches the device group tree from the API, wraps it in a root DevGroup and shows that
 * group's children in GroupListView. Tapping a row either drills into its children on this page or
 * pushes DevicesPage for that group. OnAppearing loads data only once, then subscribes to list
 * updates that GroupListPage1 sends through MessagingCenter. Leaving via either back control sets
 * m_disposed under lock(this), which removes the subscription and makes later update messages do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zaldeVia.Services;

using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device;

using System.IdentityModel.Tokens.Jwt;

using Iiot.Api;
using Iiot.Api.Models;
using Device = Xamarin.Forms.Device;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 设备分组
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPage : ContentPage
    {
        public const string Message_UpdateListView = "Message_UpdateListView";
        /// <summary>
        /// Set to the root's children after a successful load; stays at its previous value, null at
        /// first, when the load fails or the session has expired.
        /// </summary>
        public static List<DevGroup> FirstGroupList { get; set; }

        private DevGroup m_root;
        private DevGroup m_current;
        private bool m_disposed;
        /// <summary>
        /// Holds 0 until the first appearance has loaded data, then 1; it is an int so
        /// Thread.VolatileRead and VolatileWrite can be used on it.
        /// </summary>
        private int m_dataLoad;
        public GroupPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // On later appearances nothing is reloaded; groupStack is only shown again, since
            // GroupName_Tapped hides it before pushing DevicesPage.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitializeAsync();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            else if (m_root != null)
            {
                groupStack.IsVisible = true;
            }
        }

        private void AddNotify()
        {
            // Each update is moved to the main thread and takes the same lock as the back
            // handlers, so once m_disposed is set the list is no longer replaced.
            MessagingCenter.Subscribe<GroupListPage1, List<DevGroup>>(this, Message_UpdateListView, (sender, arg) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                GroupListView.ItemsSource = arg;
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }

                });
            });
        }

        private async Task InitializeAsync()
        {
            if (m_root == null)
            {
                await GetDeviceGroupData();
            }
            else
            {
                // Clearing ItemsSource first makes the list rebind even when the same Children
                // list is assigned again.
                GroupListView.ItemsSource = null;
                GroupListView.ItemsSource = m_root.Children;
                groupStack.IsVisible = true;
            }
        }

        public async Task GetDeviceGroupData()
        {
            try
            {
                var response = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // Status 0 is success; -2 shows a login timeout alert, clears CommonCache's login
                // flag and pops to the root page; any other status or an exception leaves an empty
                // root and the list untouched.
                if (response.Status == 0)
                {
                    m_root = new DevGroup(response.Result);
                    SetCurrentGroup(m_root);
                    // m_current was just set to m_root, so this branch runs whenever the root was
                    // built.
                    if (m_current != null)
                    {
                        GroupListView.ItemsSource = m_current.Children;
                        FirstGroupList = m_current.Children;
                        groupStack.IsVisible = true;
                    }
                }
                else if (response.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    m_root = new DevGroup();
                }
            }
            catch (Exception)
            {
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public void SetCurrentGroup(DevGroup group)
        {
            m_current = group;
        }

        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            SetCurrentGroup(m_root);
            // m_current is still null here if no load has succeeded and no row was tapped, so the
            // list is cleared.
            GroupListView.ItemsSource = m_current?.Children;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Both back paths share this flag, so only the first one unsubscribes; a repeated tap
            // here does not pop a second page.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<GroupListPage1, List<DevGroup>>(this, Message_UpdateListView);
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
                    MessagingCenter.Unsubscribe<GroupListPage1, List<DevGroup>>(this, Message_UpdateListView);
                    m_disposed = true;
                }
                else
                {
                    // Returning true consumes the hardware back press once the page is already
                    // disposed, so the navigation stack is not popped again.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 搜索框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceSearchPage());
        }


        /// <summary>
        /// 第一层分区点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout && (sender as StackLayout).BindingContext is DevGroup)
            {
                var group = (sender as StackLayout).BindingContext as DevGroup;

                SetCurrentGroup(group);
                // The group panel stays hidden until this page appears again.
                groupStack.IsVisible = false;
                Navigation.PushAsync(new DevicesPage(group));

            }
        }

        /// <summary>
        /// 分区下一级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout && (sender as StackLayout).BindingContext is DevGroup)
            {
                var group = (sender as StackLayout).BindingContext as DevGroup;
                SetCurrentGroup(group);
                // Drilling down replaces the list in place; the only way back up is
                // LblAllGroup_Tapped, which resets to the root.
                GroupListView.ItemsSource = m_current.Children;

            }
        }
    }
}
