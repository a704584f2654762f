/*
 * Shows a statistics detail screen. The user picks a granularity type, a date range and a
 * condition item, and rows are loaded into one of two list views through view_model. The type,
 * obj, start_time, end_time and params_in fields are shared state: tap and callback handlers set
 * them, and BtnSave_Clicked and SearchData read them later. Tapping a row in the span list
 * switches to the day list for that row's date, and tapping a day cell opens a detail bubble. The
 * file also has a SignalR connect-and-join helper and a small change-notifying VM class.
 */
using GalaSoft.MvvmLight.Views;
using IOTPlatform.Model;
using IOTPlatform.Tools;
using IOTPlatform.ViewModel;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IdentityModel.Tokens.Jwt;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        public DataStatisticDetailPage()
        {
            // The condition tree and the grand total are read once here. The day list and its
            // header start visible and the span list starts hidden, matching the default non-day
            // type.
            InitializeComponent();
            treelist = view_model.GetTreelist();
            this.lbl_acount.BindingContext = this;
            decimal total = view_model.GetUsedTotal();
            lbl_acount.Text = $"总计-{String.Format("{0:0.##}", total)}";
            day_header.IsVisible = true;
            listview_day.IsVisible = true;
            listview_month_span.IsVisible = false;
            month_timespan_header.IsVisible = false;
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        TreeObj obj;
        List<TreeObj> treelist = new List<TreeObj>();
        /// <summary>
        /// Holds a numeric code as a string, so the switch statements below compare it against the
        /// literals "0", "1" and "2".
        /// </summary>
        string type = ((int)ValueType.Year).ToString(); //0,月；1，年；2，日
        
        async void SlBackground_Tapped(object sender, EventArgs e)
        {
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            bgStack.IsVisible = false;
            // Closing the panel asks for confirmation. Cancelling clears both the shown text and
            // the chosen condition, so BtnSave_Clicked will then refuse to search.
            bool result = await DisplayAlert("提示", "是否选择当前条件", "确定", "取消");
            if (!result)
            {
                txtStatistics.Text = "";
                obj = null;
            }
        }
        async void one_entry_ld2_Focused(object sender, FocusEventArgs e)
        {
            // Unfocus runs first so the entry does not keep focus and fire this handler again when
            // the page returns.
            one_entry_ld2.Unfocus();
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            bgStack.IsVisible = false;
            await Navigation.PushAsync(new DateTypePage(this.type, txtStatistics.Text));
        }

        /// <summary>
        /// Called back from the date-type page. It replaces the granularity code that SearchData
        /// switches on.
        /// </summary>
        public void SetItemTapResult1(TreeObj obj)
        {
            this.one_entry_ld2.Text = obj.TosString();
            this.type = obj.value;
        }

        void condition_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            // Reads SelectedItem instead of e.Item, so the selection must still be set at this
            // point. It is cleared at the end of the handler so the same row can be tapped again.
            TreeObj instance = (TreeObj)condition_listview.SelectedItem;

            this.lbl_tjpoint.Text = instance.ValueMember;
            this.obj = instance;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            bgStack.IsVisible = false;
            condition_listview.SelectedItem = null;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The start is pinned to 00:00:00 and the end to 23:59:59, so picking the same day for
            // both passes the check below.
            DateTime start_time = Convert.ToDateTime(start_day.Date.ToString("yyyy-MM-dd") + " 00:00:00");
            DateTime end_time = Convert.ToDateTime(end_day.Date.ToString("yyyy-MM-dd") + " 23:59:59");
            if (start_time > end_time)
            {
                DependencyService.Get<IToastService>().ShowToast("开始时间不能大于结束时间"); 
                return;
            }
            switch (this.type)
            {
                case "0":
                    {
                        // Dates before 2000-01-01 count as unset. An unknown type code skips these
                        // checks entirely and goes straight to the condition check.
                        if (this.picker_month.Date < new DateTime(2000, 1, 1))
                        {
                            DependencyService.Get<IToastService>().ShowToast("请选择时间");
                            return;
                        }
                    }
                    break;
                case "1":
                    {
                        if (String.IsNullOrEmpty(this.entry_year.Text))
                        {
                            DependencyService.Get<IToastService>().ShowToast("请选择时间");
                            return;
                        }
                    }
                    break;
                case "2":
                    {
                        if (this.picker_day.Date < new DateTime(2000, 1, 1))
                        {
                            DependencyService.Get<IToastService>().ShowToast("请选择时间");
                            return;
                        }
                    }
                    break;
            }
            if (this.obj == null)
            {
                DependencyService.Get<IToastService>().ShowToast("请选择条件"); 
                return;
            }
            SearchData();
        }

        string start_time;
        string end_time;
        string params_in;

        /// <summary>
        /// Builds the query window from the type code. For a month the window covers that whole
        /// month, for a year the whole year, and for a day that single day. The day range set just
        /// below is only kept when no case matches.
        /// </summary>
        void SearchData() 
        {
            this.start_time = start_day.Date.ToString("yyyy-MM-dd") + " 00:00:00";
            this.end_time = end_day.Date.ToString("yyyy-MM-dd") + " 23:59:59";
            try
            {
                //统计点
                this.params_in = JsonHelper.SerializeObject(this.obj.value);
            }
            catch (Exception ex)
            {
                // On failure only a toast is shown, and the method carries on with whatever
                // params_in already held.
                DependencyService.Get<IToastService>().ShowToast("统计点参数错误！"); 
            }
            switch (this.type)
            {
                case "0":// 月
                    {
                        listview_day.IsVisible = true;
                        listview_month_span.IsVisible = false;
                        month_timespan_header.IsVisible = false;
                        day_header.IsVisible = true;
                        this.start_time = this.picker_month.Date.ToString("yyyy-MM") + "-01" + " 00:00:00";
                        // The month end is found by taking the first of the month, adding one
                        // month and going back one day. A March pick gives 03-01 up to 03-31, and
                        // a February pick lands on 28 or 29 as the calendar dictates.
                        this.end_time = new DateTime(this.picker_month.Date.Year, this.picker_month.Date.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd") + " 23:59:59";
                        InitTableDayList(this.start_time, this.end_time, this.params_in);
                    }
                    break;
                case "1":// 年
                    {
                        listview_day.IsVisible = true;
                        listview_month_span.IsVisible = false;
                        month_timespan_header.IsVisible = false;
                        day_header.IsVisible = true;
                        // The year text is concatenated without parsing. Entering 2023 gives
                        // 2023-01-01 00:00:00 through 2023-12-31 23:59:59.
                        this.start_time = this.entry_year.Text + "-01-01" + " 00:00:00";
                        this.end_time = this.entry_year.Text + "-12-31" + " 23:59:59";
                        InitTableDayList(this.start_time, this.end_time, this.params_in);
                    }
                    break;
                case "2":// 日
                    {
                        // The day type is the only case that shows the span list and its header
                        // instead of the day list.
                        listview_day.IsVisible = false;
                        listview_month_span.IsVisible = true;
                        month_timespan_header.IsVisible = true;
                        day_header.IsVisible = false;
                        this.start_time = this.picker_day.Date.ToString("yyyy-MM-dd") + " 00:00:00";
                        this.end_time = this.picker_day.Date.ToString("yyyy-MM-dd") + " 23:59:59";
                        InitTableMonthList(this.start_time, this.end_time, this.params_in);
                    }
                    break;
            }
        }


        /// <summary>
        /// 按日期
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <param name="params_in"></param>
        public void InitTableDayList(string start_time, string end_time, string params_in)
        {
            // The fields this.start_time and this.end_time are passed, not the same-named
            // parameters. The call fills the shared sb collection, and its returned total is not
            // used here.
            decimal totalPower = view_model.GetTableDayList(sb,this.type,this.start_time,this.end_time, params_in);
            listview_day.ItemsSource = sb;
        }

        /// <summary>
        /// 按年月
        /// </summary>
        /// <param name="start_time"></param>
        /// <param name="end_time"></param>
        /// <param name="params_in"></param>
        public void InitTableMonthList(string start_time, string end_time, string params_in)
        {
            // This works the same way as InitTableDayList, but fills month_sb for the span list.
            decimal totalPower = view_model.GetTableMonthList(month_sb,this.type,this.start_time, this.end_time, params_in);
            listview_month_span.ItemsSource = month_sb;
        }

        /// <summary>
        /// Both collections live as long as the page, so the same instances are rebound as
        /// ItemsSource on every search.
        /// </summary>
        ObservableCollection<Dictionary<string, object>> sb = new ObservableCollection<Dictionary<string, object>>();
        ObservableCollection<Dictionary<string, object>> month_sb = new ObservableCollection<Dictionary<string, object>>();

        private void listview_month_span_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            try
            {
                // The type is switched to the day code before the null check runs, so even a null
                // tap changes what the next save will query.
                this.type = ((int)ValueType.Day).ToString();
                if (e.Item == null)
                    return;
                listview_month_span.SelectedItem = null;
                IDictionary<string, object> row = (IDictionary<string, object>)e.Item;
                Dictionary<string, object> fatherpar = new Dictionary<string, object>();
                listview_day.IsVisible = true;
                listview_month_span.IsVisible = false;
                month_timespan_header.IsVisible = false;
                day_header.IsVisible = true;
                // The row must carry a DateTime under the DATE key. Otherwise the cast throws and
                // the exception is only logged.
                DateTime temp = (DateTime)row["DATE"];
                date = temp;
                start_day.Date = temp;
                end_day.Date = temp;
                // The date range is taken from the pickers that were just set, and the previous
                // params_in is reused to load that one day's rows.
                this.start_time = start_day.Date.ToString("yyyy-MM-dd") + " 00:00:00";
                this.end_time = end_day.Date.ToString("yyyy-MM-dd") + " 23:59:59";
                InitTableDayList(this.start_time, this.end_time, this.params_in);
            }
            catch (Exception ex) 
            {
                logger.Error(ex);
            }
        }

        async void Listview_day_Cell_Tapped(object sender, EventArgs e)
        {
            var view = (ViewCell)sender;
            // The cell's BindingContext must be a DataStatisticModel. START_TIME and END_TIME go
            // through Convert.ToDateTime, so they must be parseable.
            var instance = (Model.ViewModel.DataStatisticModel)view.BindingContext;
            var DefaultOption = new BubblePageOption
            {
                FontColor = new Xamarin.Forms.Color(0, 0, 0, 1),
                BackgroundTransparent = true,
                ShowBorder = false,
                VoiceText = "终端数据-" + ((DateTime)Convert.ToDateTime(instance.START_TIME)).ToString("yyyy年MM月dd日 HH:mm") + "-" + ((DateTime)Convert.ToDateTime(instance.END_TIME)).ToString("yyyy年MM月dd日 HH:mm"),
                Text = $@"起始时间:{((DateTime)Convert.ToDateTime(instance.START_TIME)).ToString("yyyy年MM月dd日 HH:mm")}
结束时间:{((DateTime)Convert.ToDateTime(instance.END_TIME)).ToString("yyyy年MM月dd日 HH:mm")}
持续时间:{instance.TIME_LENGTH}
数据:{instance.USED}
次数:{instance.PARM}", 
            };
            await Navigation.PushHUDBubblePageAsync(DefaultOption);
        }
        /// <summary>
        /// An empty message or voice string skips the toast or the audio playback independently of
        /// the other.
        /// </summary>
        public void BackEvent(string message,string voice) 
        {
            if(message!="")
                DependencyService.Get<IToastService>().ShowToast(message);
            if (voice!="")
                DependencyService.Get<IAudioPlayService>().PlayVoice(voice);
        }
        public async void FromUrl(string preUrl, Dictionary<string, object> info, string reqUrl)
        {
            // The connection is limited to the WebSockets transport. It is stored in conxn, which
            // JoinGroup needs, and started before any invoke.
            conxn = new HubConnectionBuilder().WithUrl(reqUrl, HttpTransportType.WebSockets).Build();
            await conxn.StartAsync();
            var handler = new JwtSecurityTokenHandler();
            if (info == null)
                info = new Dictionary<string, object>();
            // Dictionary.Add throws if the caller's info already has a clientType key. The
            // caller's dictionary is also changed in place.
            info.Add("clientType", ClientType.Mobile.ToString());
            string token = handler.WriteToken(JWTUtil.generateToken(info));
            // The token built from info is sent together with preUrl, which arrives in JoinGroup
            // as its type argument.
            JoinGroup(token, preUrl);
        }
         
        public HubConnection conxn;

        public async void JoinGroup(string token,string type)
        {
            // This needs conxn to exist and be started, which FromUrl does before calling it.
            await conxn.InvokeAsync("JoinGroup", token, type);
        }

    }
    /// <summary>
    /// A minimal INotifyPropertyChanged holder for one decimal total that bindings can observe.
    /// </summary>
    public class VM:INotifyPropertyChanged
    {
        public decimal _totalPower;

        public decimal totalPower { 
            set { 
                _totalPower = value;
                // The event is raised on every assignment, even when the value is unchanged.
                ChangeProperty("totalPower");
            }
            get {
                return _totalPower;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 成员更改
        /// </summary>
        /// <param name="PropertyName"></param>
        public void ChangeProperty(String PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
