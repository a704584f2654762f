/*
 * Loads the device group tree from the API once, when the page first appears, and shows the root's
 * child groups in GroupListView. GetDeviceGroupData wraps the result in a root DevGroup, makes it
 * the current group and stores its children in the static FirstGroupList. Tapping a row makes that
 * row's group current and opens DevicesPage for it. The back button pops the page at most once,
 * using a lock and a flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupingPage : ContentPage
    {

        /// <summary>
        /// 返回到设备分区后进入的第一分区
        /// </summary>
        public static List<DevGroup> FirstGroupList { get; set; }

        public GroupingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根节点
        /// </summary>
        private DevGroup m_root;
        /// <summary>
        /// The group whose children are listed; it is set to the root after loading and to the
        /// tapped group on selection.
        /// </summary>
        private DevGroup m_current;

        /// <summary>
        /// 页面是否已经销毁标志，此标志做线程间同步使用
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 0 until the first load has finished, then 1; it is read and written with volatile
        /// operations.
        /// </summary>
        private int m_dataLoad;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Network errors are caught inside the load, so the flag is set even after a failed
            // load, and later appearances do not fetch again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitializeAsync();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 首次加载数据
        /// </summary>
        private async Task InitializeAsync()
        {
            if (this.m_root == null)
            {
                await this.GetDeviceGroupData();
            }
            else
            {
                // Clearing ItemsSource first makes the list redraw even when the same Children
                // list is bound again.
                this.GroupListView.ItemsSource = null;
                this.GroupListView.ItemsSource = m_root.Children;
                this.groupStack.IsVisible = true;
            }
        }

        /// <summary>
        /// 后台获取设备分区数据
        /// </summary>
        public async Task GetDeviceGroupData()
        {
            try
            {
                var ret = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // Status 0 is success; any other status leaves an empty root, so m_root is no
                // longer null.
                if (ret.Status == 0)
                {
                    m_root = new DevGroup(ret.Result);
                    this.SetCurrentGroup(m_root);
                    if (this.m_current != null && m_current.Children != null)
                    {
                        this.GroupListView.ItemsSource = m_current.Children;
                        GroupingPage.FirstGroupList = this.m_current.Children;
                        this.groupStack.IsVisible = true;
                    }
                }
                else
                {
                    m_root = new DevGroup();
                }
            }
            catch (Exception)
            {
                // The list stays hidden because groupStack is not made visible on this path.
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 设置当前分区
        /// </summary>
        /// <param name="group"></param>
        public void SetCurrentGroup(DevGroup group)
        {
            this.m_current = group;
        }

        /// <summary>
        /// 返回按钮事件
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag let only the first tap pop the page; m_disposed is never
            // reset, so later taps do nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 搜索事件
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 分区选择事件
        /// </summary>
        private void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stack)
            {
                // Each row's BindingContext is its DevGroup item; taps whose sender is not such a
                // row are ignored.
                if (stack.BindingContext is DevGroup group)
                {
                    this.SetCurrentGroup(group);
                    this.groupStack.IsVisible = false;
                    this.Navigation.PushAsync(new DevicesPage(group));
                }
            }
        }
    }
}
