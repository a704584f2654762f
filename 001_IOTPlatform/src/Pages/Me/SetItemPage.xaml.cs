/*
 * Lists the alarm triggers returned by the API as display rows, and lets the user open one or add
 * a new one. Each time the page appears after having disappeared, GetTriggers clears and refills
 * two parallel lists: the raw Trigger objects and the SetItemListModel rows bound to lv_trigger.
 * Because both lists are filled in the same order, a row's selected index also picks its Trigger
 * for the detail page. m_dataLoad is reset when the page disappears so that returning from a
 * pushed page reloads the data.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    /// <summary>
    /// 预警设置页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetItemPage : ContentPage
    {
        /// <summary>
        /// Rows bound to lv_trigger. The same instance is cleared and refilled on every load rather
        /// than replaced.
        /// </summary>
        public List<SetItemListModel> ListModelData { get; set; } = new List<SetItemListModel> ( );
        /// <summary>
        /// Raw triggers kept index-aligned with ListModelData, so position i in one list matches
        /// position i in the other.
        /// </summary>
        readonly private List<Trigger> m_triggerList = new List<Trigger> ( );

        /// <summary>
        /// 资源释放标志
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// 数据加载标志
        /// </summary>
        private int  m_dataLoad = 0;
        public SetItemPage( )
        {
            InitializeComponent ( );
        }
        /// <summary>
        /// 显示事件
        /// </summary>
        protected override async void OnAppearing( )
        {
            base.OnAppearing ( );
            // The flag is set to 1 only after the load finishes, and OnDisappearing sets it back
            // to 0. So coming back from TriggerDetailPage or AddTriggerPage fetches the list
            // again.
            if (Thread.VolatileRead ( ref m_dataLoad ) == 0)
            {
                await GetTriggers ( );
                Thread.VolatileWrite ( ref m_dataLoad, 1 );
            }
        }
        /// <summary>
        /// 消失事件
        /// </summary>
        protected override void OnDisappearing( )
        {
            base.OnDisappearing ( );
            Thread.VolatileWrite ( ref m_dataLoad, 0);
        }

        /// <summary>
        /// 返回按钮单击事件 
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Guards against a double tap popping the page twice. Once m_disposed is set, later
            // taps on this instance do nothing.
            lock (this)
            {
                if (!this.m_disposed)
                {
                    Navigation.PopAsync ( );
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// 加载预警设置列表
        /// </summary>
        /// <returns></returns>
        public async Task GetTriggers( )
        {
            try
            {
                // Both lists are cleared together so their indexes stay aligned, even if the
                // request below throws before refilling them.
                m_triggerList.Clear ( );
                ListModelData.Clear ( );
                // Requests page 1 with a page size of 100, so only that first page is ever listed.
                PageResult<Trigger> response = await ApiClient.GetInstance().GetTriggerAsync ( 1, 100, "1=1");
                if (response.Status == 0)
                {
                    Trigger[] triggers = response.Result;
                    if (triggers.Length > 0)
                    {
                        for (int i = 0; i < triggers.Length; i++)
                        {
                            Trigger trigger = triggers[i];
                            // The "F" format uses the current culture's default decimal digits.
                            // For example, 12.5 becomes "12.50" where that default is two.
                            string strParam = string.Format ( "{0:F}", trigger.Param1 );
                            string strParam2 = string.Format ( "{0:F}", trigger.Param2 );
                            string strCdtn = string.Empty;
                            // Turns the numeric condition code into readable text. Codes 4 and 5
                            // use both parameters, and any code outside 0 to 7 shows "NULL".
                            switch (trigger.Cdtn)
                            {
                                case 0:
                                    strCdtn = "开关OFF";
                                    break;
                                case 1:
                                    strCdtn = "开关ON";
                                    break;
                                case 2:
                                    strCdtn = "数值小于" + strParam;
                                    break;
                                case 3:
                                    strCdtn = "数值大于" + strParam;
                                    break;
                                case 4:
                                    strCdtn = "数值大于" + strParam + "且小于" + strParam2;
                                    break;
                                case 5:
                                    strCdtn = "数值小于" + strParam + "或大于" + strParam2;
                                    break;
                                case 6:
                                    strCdtn = "数值等于" + strParam;
                                    break;
                                case 7:
                                    strCdtn = "累积值到" + strParam;
                                    break;
                                default:
                                    strCdtn = "NULL";
                                    break;
                            }
                            string strCdtn1 = strCdtn;
                            var setitem = new SetItemListModel
                            {
                                Id = trigger.Id,
                                Used = trigger.Enabled,
                                Name = trigger.Name,
                                AlmMode = trigger.AlmMode,
                                DeviceId = trigger.DeviceId,
                                DeviceName = string.Format("{0}{1}{2}",trigger.DeviceName,"—",trigger.PointName),
                                Save = (trigger.Store) ? ("保存") : "无保存",
                                Criteria = strCdtn1,
                            };
                            // A LinkPointId of -1 with Link set shows "all devices". Otherwise
                            // Link shows the linked device and point names, and no Link shows "no
                            // linkage".
                            if (trigger.LinkPointId == -1) setitem.Linkage = trigger.Link ? ("全部设备") : "无联动";
                            else setitem.Linkage = trigger.Link ? (string.Format("{0}—{1}",trigger.LinkDeviceName,trigger.LinkPointName)) : "无联动";
                            m_triggerList.Add ( trigger );
                            ListModelData.Add( setitem );
                        }
                        // The list instance never changes, so assigning it again alone would not
                        // refresh the view. Setting null first forces the ListView to rebuild its
                        // rows.
                        lv_trigger.ItemsSource = null;
                        lv_trigger.ItemsSource = ListModelData;
                    }
                    else
                    {
                        // Rebinding the empty list clears rows left over from an earlier load.
                        lv_trigger.ItemsSource = null;
                        lv_trigger.ItemsSource = ListModelData;
                    }
                }
                else if (response.Status == -2)
                {
                    // Status -2 is treated as an expired login: the user is alerted, the cached
                    // login flag is cleared, and the app returns to the root page.
                    await this.DisplayAlert ( string.Empty, "登录超时，请重新登录", "确定" );
                    CommonCache.GetInstance ( ).Islogin = false;
                    await this.Navigation.PopToRootAsync ( );
                }
                else
                {
                    // Any other non-zero status shows the server's message as a short alert.
                    DependencyService.Get<zaldeVia.Services.IMessage> ( )
                                        .ShortAlert ( response.Msg );
                }
            }
            catch (Exception)
            {
                // Every exception, including a failed request or a bad response, ends up here with
                // the same network message.
                DependencyService.Get<zaldeVia.Services.IMessage> ( )
                                        .ShortAlert ( "您的网络信号弱或网络异常" );
            }
        }
        /// <summary>
        /// 报警列表单击事件
        /// </summary>
        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            int i = e.SelectedItemIndex;
            // SelectedItem is null when the selection is cleared, and the range check keeps the
            // index valid for m_triggerList.
            if (e.SelectedItem == null || i < 0 || i >= m_triggerList.Count) return;
            SetItemListModel setItemModel = e.SelectedItem as SetItemListModel;
            // Passes both the raw Trigger and its display row to the detail page.
            Navigation.PushAsync ( new TriggerDetailPage ( m_triggerList [ i ], setItemModel ) );
        }
        /// <summary>
        /// 添加按钮单击事件
        /// </summary>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // The list is not updated here; the reload happens in OnAppearing when this page shows
            // again.
            Navigation.PushAsync ( new AddTriggerPage ( ) );
        }
    }
}
