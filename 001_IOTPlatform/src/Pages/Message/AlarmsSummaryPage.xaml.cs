/*
 * Shows historical alarms filtered by a date range and a keyword. When the page appears, and when
 * the search button is clicked, UpdateAlarmData fetches records through the shared ApiClient,
 * reformats their times and binds them to the list, or shows the no-data label when none come
 * back. The search handler rejects a start date later than the end date before querying. The back
 * button pops the page only once, guarded by a flag.
 */
using System;
using System.Collections.Generic;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsSummaryPage : ContentPage
    {      
        private bool m_disposed = false;
        public AlarmsSummaryPage()
        {         
            InitializeComponent();
            // The start picker defaults to seven days before now, so the first load from
            // OnAppearing covers the past week up to the end picker's date.
            this.dpStartDate.Date = DateTime.Now.AddDays(-7);
        }

        protected override async void OnAppearing()
        {
            
            base.OnAppearing();
            // This runs on every appearance with an empty key, so any keyword typed earlier is
            // ignored when the page reloads here.
            await UpdateAlarmData(this.dpStartDate.Date.ToString("yyyy-MM-dd"),this.dpEndDate.Date.ToString("yyyy-MM-dd"),"");
        }
        /// <summary>
        /// Dates arrive as yyyy-MM-dd strings. A Status of 0 counts as success; any other status
        /// shows the server's Msg. Any exception shows the generic network alert, including a
        /// time-parse failure.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateAlarmData(string start, string end, string key)
        {
            try
            {
                List<MsgListItemModel> datas = new List<MsgListItemModel>();
                var data = await ApiClient
                                    .GetInstance()
                                    .GetAlarmHistAsync(1, 100, start, end, key);
                if (data.Status == 0)
                {
                    List<MsgListItemModel> msgList = new List<MsgListItemModel>();
                    HistAlarm[] moduleList = data.Result;
                    if (moduleList != null)
                    {
                        MsgListItemModel msgItem;
                        foreach (var item in moduleList)
                        {
                            // If Convert.ToDateTime cannot parse AlarmTime, it throws, which
                            // abandons the whole list and shows the network alert. An empty
                            // AckTime stays empty instead of being parsed.
                            msgItem = new MsgListItemModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                AlarmTime = Convert.ToDateTime(item.AlarmTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                Category = item.Category,
                                Type=item.Type,
                                Level=item.Level,
                                Source=item.Source,
                                Content=item.Content,
                                Status=item.Status,
                                AckName=item.AckName,
                                AckContent=item.AckContent,                              
                                AckTime = string.IsNullOrEmpty(item.AckTime) ? string.Empty : Convert.ToDateTime(item.AckTime).ToString("yyyy-MM-dd HH:mm:ss")                               
                            };
                            datas.Add(msgItem);
                        }
                    }
                    // On an empty result the old ItemsSource is left bound but hidden behind the
                    // no-data label.
                    if (datas == null || datas.Count == 0)
                    {
                        this.lvwAlarms.IsVisible = false;
                        this.lbl_nodata.IsVisible = true;
                    }
                    else
                    {
                        this.lvwAlarms.ItemsSource = datas;
                        this.lvwAlarms.IsVisible = true;
                        this.lbl_nodata.IsVisible = false;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(data.Msg);
                }
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void LvwAlarms_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
   
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is never reset, so repeated taps pop the page only once.
                if (!this.m_disposed)
                {
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            //加载历史告警数据
            DateTime startTime = this.dpStartDate.Date;
            DateTime endTime = this.dpEndDate.Date;
            // Only a strictly later start is rejected; equal dates pass, so picking the same day
            // twice searches that single day.
            if(startTime.CompareTo(endTime)>0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }
            // Text is null if nothing was typed, and it is passed on unchanged.
            string key = this.entry_key.Text;
            await UpdateAlarmData(startTime.ToString("yyyy-MM-dd"),endTime.ToString("yyyy-MM-dd"),key);
        }
    }
}
