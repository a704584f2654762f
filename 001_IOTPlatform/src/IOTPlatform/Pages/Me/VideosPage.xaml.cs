/*
 * Shows the video devices that belong to one device group and lets the user browse the group tree
 * in an overlay to pick another group. On first appearance it fetches the group tree, makes the
 * root current and loads that group's devices through DealwithData. The m_dataLoad flag is reset
 * when the page disappears, so every return to the page reloads both the tree and the list. The
 * overlay handlers move m_current up and down the tree through SetCurrentGroup, and tapping a
 * group name or the parent row reloads the list. A status of -2 from either API call goes to
 * ResultTokenInvalid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideosPage : ContentPage
    {
        /// <summary>
        /// Tree built from the server's group list. It stays null until the first load returns and
        /// becomes an empty DevGroup on failure.
        /// </summary>
        private DevGroup m_root;
        /// <summary>
        /// Group shown in the overlay and used to filter the device list. Only SetCurrentGroup
        /// assigns it.
        /// </summary>
        private DevGroup m_current;
        /// <summary>
        /// Set once the page has been popped, so later back taps do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 0 means data must be loaded on the next appearance and 1 means it has been loaded. It is
        /// accessed only through volatile reads and writes.
        /// </summary>
        private int m_dataLoad;

        public VideosPage()
        {
            InitializeComponent();
            // An alpha of 0.7 makes the overlay backdrop semi-transparent black.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitializeAsync();
                // The flag is written only after the whole load, including the device list, has
                // finished.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Returning from a pushed page such as search, video or add therefore triggers a fresh
            // load.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private async Task InitializeAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // The indicator is hidden for every status, but only when the call returns without
                // throwing.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    m_root = new DevGroup(result.Result);
                    SetCurrentGroup(m_root);
                    if (m_current != null)
                    {
                        // The filter is built from the path of the group just made current, which
                        // here is the root.
                        await DealwithData("grouppath like'" + m_current.Path + "%25'");
                    }
                }
                else if (result.Status == -2)
                {
                    await ResultTokenInvalid();
                }
                else
                {
                    // A non-null root lets LblAllGroup_Tapped still open the overlay after a
                    // failed load.
                    m_root = new DevGroup();
                }
            }
            catch (Exception)
            {
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock together with m_disposed lets only the first back tap pop the page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new VideoSearchPage());
        }

        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            if (m_root == null)
            {
                return;
            }
            bgStack.IsVisible = true;
            groupStack.IsVisible = true;
            groupView.IsVisible = true;
            SetCurrentGroup(m_root);
            // Opening the overlay always starts again at the root and shows its children.
            GroupListView.ItemsSource = m_current.Children;
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceListItemModel item)
            {
                // The device id is handed to VideoPage through CommonCache instead of its
                // constructor.
                CommonCache.GetInstance().VideoId = item.Id;
                Navigation.PushAsync(new Device.VideoPage());
            }
            // Clearing the selection lets the same row be tapped again.
            lvwDevices.SelectedItem = null;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // The root has no parent to step back to.
            if (m_current != null && !m_current.IsRoot)
            {
                SetCurrentGroup(m_current.Parent);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                // Reloads the list for the group currently open in the overlay, then hides the
                // overlay.
                await DealwithData("grouppath like'" + m_current.Path + "%25'");
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout layout && layout.BindingContext is DevGroup group)
            {
                // Steps into a child group without reloading the device list.
                SetCurrentGroup(group);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is Label label && label.BindingContext is DevGroup group)
            {
                SetCurrentGroup(group);
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                await DealwithData("grouppath like'" + m_current.Path + "%25'");
            }
        }

        private async Task DealwithData(string where)
        {
            var list = new List<DeviceListItemModel>();
            try
            {
                var result = await ApiClient.GetInstance().GetVideosAsync(where);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        if (m_current != null)
                        {
                            lbl_GroupName.Text = m_current.Name;
                        }
                        var videos = result.Result;
                        int total = videos.Length;
                        int online = 0;
                        foreach (var video in videos)
                        {
                            list.Add(new DeviceListItemModel
                            {
                                Id = video.Id,
                                ComCode = video.ComCode,
                                Name = video.Name,
                                DeviceType = video.DeviceType,
                                DevImage = video.Image,
                                IsOnline = !video.OffAlm
                            });
                            if (!video.OffAlm)
                            {
                                online++;
                            }
                        }
                        // For example, 5 videos with 3 where OffAlm is false give a title ending
                        // in (3/5).
                        lblTitle.Text = string.Format("摄像机({0}/{1})", online, total);
                    }
                    // Each row is given 48 units, so 5 devices make the list 240 tall. A null
                    // Result leaves the list empty, with height 0.
                    lvwDevices.HeightRequest = list.Count * 48;
                    // Setting the source to null first forces the view to rebind even if the list
                    // reference were reused.
                    lvwDevices.ItemsSource = null;
                    lvwDevices.ItemsSource = list;
                    return;
                }
                if (result.Status == -2)
                {
                    await ResultTokenInvalid();
                    return;
                }
                // Any other status shows the server's message.
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task ResultTokenInvalid()
        {
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            // The login flag is cleared before popping, so the root page sees the logged-out
            // state.
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }

        private void SetCurrentGroup(DevGroup group)
        {
            m_current = group;
            lblParentGroup.Text = m_current.Name;
            // The group back button is hidden while the root is current.
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new VideoAddPage());
        }
    }
}
