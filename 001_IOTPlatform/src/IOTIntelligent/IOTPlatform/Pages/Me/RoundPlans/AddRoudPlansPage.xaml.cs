/*
 * A Xamarin.Forms page where the user fills in a name, a start date, a start time, an interval, a
 * maximum open-valve count, a cycle count and a device, then posts them through
 * ApiClient.PostRoundPlans. One overlay time picker serves two fields: TapOpenTime_Tapped stores
 * the target in m_bStartClick, and ConfirmButton_Clicked sends the picked TimeSpan to that field.
 * The device comes from a list overlay filled by DealwithData and chosen in
 * DataType_listView_ItemSelected. BtnNext_Clicked and AddOperation_Click run the same checks and
 * the same post. The first only returns to the previous page, while the second also opens
 * RoundInfoPage with the returned id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRoundPlansPage : ContentPage
    {
        public AddRoundPlansPage()
        {
            InitializeComponent();
            // Both overlay backdrops use black at 0.7 alpha, so the page shows dimmed behind the
            // device list and behind the time picker.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            OperationStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lbl_pointsName.TextChanged += EdtValue_TextChanged;
           
        }
        /// <summary>
        /// 输入框值变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {         
        // After the first edit of the name, the save button is enabled and recoloured once; later
        // keystrokes find it enabled and do nothing.
        if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_pointsName.Focus();
            // TimingPoints in the shared cache is emptied both when the page appears and when it
            // disappears, so it holds nothing from other pages while this one is used.
            CommonCache.GetInstance().TimingPoints.Clear();     
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CommonCache.GetInstance().TimingPoints.Clear();   
        }
        bool m_disposed = false;
        /// <summary>
        /// Picker target: 0 is the start time, 1 is the interval and 2 is GounpsTime, as
        /// ConfirmButton_Clicked handles them.
        /// </summary>
        int m_bStartClick = 0;
        TimeSpan dpStartTime = new TimeSpan();
        TimeSpan dpItervalTime = new TimeSpan();
        int m_IntervalTIme;
        string m_startTime = string.Empty;
        TimeSpan GounpsTime = new TimeSpan();

        /// <summary>
        /// 回退按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the m_disposed flag make PopAsync run at most once even on rapid
            // repeated taps; after that, the back button does nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused; levels 3 and below may continue.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {

                // Convert.ToInt32 gives 0 for a null string and throws on non-numeric text, which
                // the catch below turns into a toast. Here a count of 0 passes; AddOperation_Click
                // rejects it.
                int m_AllOpenValveCount = Convert.ToInt32(lblMaxVCount.Text);

                if (m_AllOpenValveCount > 16)
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败，最大开阀范围1至16");
                    return;
                }

                int cycleCount = Convert.ToInt32(lblCycleTimes.Text);
                // A label still showing the placeholder "0 分钟", a device id of 0, or a start time
                // of exactly 00:00:00 all count as unset. For example, picking midnight as the
                // start time is rejected.
                if (lbl_pointsName.Text == null || lblMaxVCount.Text == null
                    || lblCycleTimes.Text == null || Interval_label.Text == "0 分钟" || start_label.Text == "0 分钟"
                    || dpStartTime.ToString() == "00:00:00" || m_RoundDeviceId == 0)
                {
                    await DisplayAlert(string.Empty, "选项不能为空", "确定");
                    return;
                }

                // The date is sent as yyyy-MM-dd and the start as the full TimeSpan text, for
                // example "08:30:00". The interval is sent as whole minutes.
                ResultTypr resultTypr = await ApiClient.GetInstance().PostRoundPlans(lbl_pointsName.Text, dpStartDate.Date.ToString("yyyy-MM-dd"),
                    m_startTime, m_AllOpenValveCount, cycleCount, m_IntervalTIme, m_RoundDeviceId, true);

                if (resultTypr.Status == 0)
                {
                    m_ResultId = resultTypr.Result;
                    await Navigation.PopAsync();
                    // The toast is shown after the page has already been popped.
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resultTypr.Msg);
                }
            }
            catch (Exception ex)
            {
                // Any conversion or network exception ends in a toast with empty text.
                DependencyService.Get<IMessage>().ShortAlert("");
            }
        }
        /// <summary>
        /// 点击开始时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(true);
            // If the sender is neither layout, m_bStartClick keeps its previous value, and the
            // picker that was just shown writes to that earlier target.
            var context = sender as StackLayout;
            if (context != null)
            {
                if (context == this.start_layout)
                {
                    m_bStartClick = 0;
                }
                else if (context == this.Interval_layout)
                {
                    m_bStartClick = 1;
                }
               
            }
        }
        /// <summary>
        /// 显示滑动空间
        /// </summary>
        /// <param name="bshow"></param>
        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                this.OperationStack.IsVisible = true;
                this.customView.IsVisible = true;
                this.new_timepicker.IsShowTimePicker = true;
            }
            else
            {
                this.OperationStack.IsVisible = false;
                this.customView.IsVisible = false;
                this.new_timepicker.IsShowTimePicker = false;
            }
        }
        /// <summary>
        /// 点击滑动背景
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(false);
        }
        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var context = this.new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                dpStartTime = context;
                // The label shows only hours and minutes, for example 08:30, while m_startTime
                // keeps "08:30:00" for the post.
                start_label.Text = context.ToString(@"hh\:mm");
                m_startTime = context.ToString();
            }
            else if (m_bStartClick == 1)
            {
                dpItervalTime = context;
                // dpItervalTime is stored before the range check, so a rejected value is still
                // kept, but the label and m_IntervalTIme stay unchanged. 10080 is 7 × 24 × 60
                // minutes.
                if (context.TotalMinutes > 10080)
                {
                    DependencyService.Get<IMessage>().ShortAlert("循环间隔不超过7天");
                    return;
                }
                // For example, a pick of 1 h 30 m gives TotalMinutes 90 and the label "90 分钟".
                Interval_label.Text = context.TotalMinutes.ToString() + " 分钟";
                m_IntervalTIme = Convert.ToInt32(context.TotalMinutes);
            }
            else if (m_bStartClick == 2)
            {

                GounpsTime = context;
            }
        }
        /// <summary>
        /// 添加操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        int m_ResultId = 0;
        private async void AddOperation_Click(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
      
            // After one successful post, m_ResultId is non-zero and later taps only navigate,
            // without posting again.
            if (m_ResultId != 0)
            {
                await Navigation.PopAsync();
                // Popping before pushing makes RoundInfoPage take this page's place on the
                // navigation stack.
                await Navigation.PushAsync(new RoundInfoPage(m_ResultId));
            }
            else
            {
                try
                {
                    int m_AllOpenValveCount = Convert.ToInt32(lblMaxVCount.Text);

                    // Unlike BtnNext_Clicked, an empty or zero count is refused here.
                    if (m_AllOpenValveCount == 0 || m_AllOpenValveCount > 16)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("添加失败，最大开阀数不能大于16");
                        return;
                    }

                    int cycleCount = Convert.ToInt32(lblCycleTimes.Text);
                    if (lbl_pointsName.Text == null || lblMaxVCount.Text == null
                        || lblCycleTimes.Text == null || Interval_label.Text == "0 分钟" || start_label.Text == "0 分钟"
                        || dpStartTime.ToString() == "00:00:00" || m_RoundDeviceId == 0)
                    {
                        await DisplayAlert(string.Empty, "选项不能为空", "确定");
                        return;
                    }

                    ResultTypr resultTypr = await ApiClient.GetInstance().PostRoundPlans(lbl_pointsName.Text, dpStartDate.Date.ToString("yyyy-MM-dd"),
                        m_startTime, m_AllOpenValveCount, cycleCount, m_IntervalTIme, m_RoundDeviceId, true);

                    if (resultTypr.Status == 0)
                    {
                        m_ResultId = resultTypr.Result;
                        await Navigation.PopAsync();
                        await Navigation.PushAsync(new RoundInfoPage(m_ResultId));
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(resultTypr.Msg);
                    }
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ShortAlert("");
                }
            }
        }
        /// <summary>
        /// 点击控制组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Gateway_Tapped(object sender, EventArgs e)
        {
            await DealwithData();
        }
        private async Task DealwithData()
        {
            List<DeviceListItemModel> devicelist = new List<DeviceListItemModel>();
            try
            {
                // Only devices queried with parentId=0 are listed; each is reduced to its id, name
                // and ComCode.
                ArrayResult<DeviceBrif> result = await ApiClient.GetInstance().GetDevicesStatusAsync("parentId=" + 0);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (var info in result.Result)
                        {
                            devicelist.Add(new DeviceListItemModel() { Id = info.Id, Name = info.Name,ComCode =info.ComCode });
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // The overlay opens even after an error or a failed status, showing whatever was
            // collected (possibly an empty list).
            UpdateDataTypeView(true);
            // ItemsSource is cleared first so the ListView rebinds to the new list instance.
            type_listview.ItemsSource = null;
            type_listview.ItemsSource = devicelist;
            // Each row is given 50 units of height, so 6 devices make the list 300 tall.
            type_listview.HeightRequest = devicelist.Count * 50;
        }
        /// <summary>
        /// 更新显示
        /// </summary>
        /// <param name="show"></param>
        private void UpdateDataTypeView(bool show)
        {
            if (show)
            {
                typeGroupStack.IsVisible = true;
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                typeGroupStack.IsVisible = false;
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }
        /// <summary>
        /// 选择数据类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataType_listView_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is DeviceListItemModel model)
            {
                lblBingingGateway.Text = model.Name;
                // The chosen id replaces the default 0, which the submit checks treat as "no
                // device chosen".
                m_RoundDeviceId = model.Id;
            }
            UpdateDataTypeView(false);
        }
        private void SlBack_Tapped(object sender, EventArgs e)
        {
            UpdateDataTypeView(false);
        }

        int m_RoundDeviceId = 0;
  
        private void Lbl_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;
            // The pattern accepts only positive integers without leading zeros, so "0", "05" or an
            // emptied field all raise the "请输入数字" toast.
            if (IsNumeric(e.NewTextValue))
            {
                if(entry == lblMaxVCount)
                {
                
                    // Checking the length first stops Convert.ToInt32 from being reached with long
                    // input. For example, "17" has two digits but exceeds 16 and triggers the
                    // warning. The entry keeps its text; only a toast is shown.
                    if (e.NewTextValue.Length > 2 || Convert.ToInt32( e.NewTextValue ) > 16 )
                    {
                        DependencyService.Get<IMessage>().ShortAlert("最大开阀范围1至16");
                        return;
                    }
                }
                else if (entry == lblCycleTimes)
                {
       
                    // For cycle counts, up to three digits are allowed. For example, "255" passes
                    // the length check and is then rejected as over 254.
                    if (e.NewTextValue.Length > 3 || Convert.ToInt32(e.NewTextValue) > 254)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("循环次数范围1至254");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入数字");
            }

        }
        /// <summary>
        /// 检测输入的文本是否为数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsNumeric(string str)
        {
            // A new Regex is built on every call; the ^ and $ anchors require the whole string to
            // match.
            System.Text.RegularExpressions.Regex hexRegex = new System.Text.RegularExpressions.Regex("^[1-9]\\d*$");

            return hexRegex.IsMatch(str);
        }
       
    }
}
