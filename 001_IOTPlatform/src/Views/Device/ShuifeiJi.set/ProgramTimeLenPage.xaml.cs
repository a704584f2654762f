/*
 * Shows the watering program's runtime data for a device and lets the user pick which control
 * point a loop program is sent to. OnAppearing registers a messenger handler and starts a loop
 * that polls the device every 5 seconds until GlobalSettings.Get_Runtime_190 becomes nonzero.
 * RefreshData then cuts tagged fields out of GlobalSettings.Run_data_190 into waterPoint rows and
 * fills labels from mDeviceModel. Control points are chosen from a 10x10 grid of controlPoint
 * items or typed as comma-separated numbers, checked against mDeviceModel.disabled_points, and
 * held in rushenindex. loopSetting then sends commands according to the static send_type.
 * Throughout, 1 or 0 is sent under the "Loading" token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using IOTPlatform.Models;
using IOTPlatform.Utils;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static IOTPlatform.Models.DeviceData;
using IOTPlatform.Views;
using IOTPlatform.Models.ShuifeiJi;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using static IOTPlatform.ViewModels.ShuifeiJi.DevicePoolSettingViewModel;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
        /// <summary>
        /// Its Count is read by viewdatapee and RefreshData to decide whether to send 1 under
        /// "Loading". MoreConfirmButton_Clicked adds to it on empty input, and MoreInput_Tapped and
        /// SlBackground_Tapped clear it.
        /// </summary>
        inputCache inputcache = new inputCache();
        ObservableCollection<waterPoint> points = new ObservableCollection<waterPoint>();//循环点数据，需要每次重新赋值
        /// <summary>
        /// Picks the branch in loopSetting. Each branch first sets it to 5, which has no case, so
        /// calls made while a send is running fall to default and return. Because it is static,
        /// every instance of the page shares it.
        /// </summary>
        public static int send_type = 1;
        public ProgramTimeLenPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// "5" is the default. loopSetting sends "5k" in its place whenever it builds a command.
        /// </summary>
        string rushenindex = "5";//入渗控制点
        protected override void OnAppearing()
        {
            // The token joins "programtime" with TaskAddr_190, so only messages sent under that
            // exact string reach viewdatapee.
            Messenger.Default.Register<string>(this, "programtime" + GlobalSettings.TaskAddr_190, viewdatapee);
            minute = "";
            // Convert.ToDateTime throws if OpenTime cannot be parsed as a date, which stops the
            // rest of OnAppearing.
            second = Convert.ToDateTime(mDateViewModel.OpenTime).ToLongTimeString().ToString();
            // Decides which value getResponseMsg sends under "Loading": 1 while it is false, 0
            // while it is true.
            isstop = GlobalSettings.Pump_valve_running;
            // The returned task is not awaited, so OnAppearing finishes at once while polling goes
            // on in the background.
            getResponseMsg();
        }
        public bool isstop;

        /// <summary>
        /// Has no timeout. While Get_Runtime_190 stays 0x00 it resends the request every 5 seconds,
        /// then calls RefreshData once the value changes.
        /// </summary>
        async Task getResponseMsg()
        {
           while( GlobalSettings.Get_Runtime_190 == 0x00)
            {
                if (!isstop)
                {
                    Messenger.Default.Send(1, "Loading");
                    isstop = false;
                }
                else
                {
                    Messenger.Default.Send(0, "Loading");
                }
                DeviceData.SocketSend(DeviceData.Get_ProgramRuntime(190));
                await Task.Delay(5000);
            }
            if (!isstop)
            {
                Messenger.Default.Send(1, "Loading");
                isstop = false;
            }
            else
            {
                Messenger.Default.Send(0, "Loading");
            }
            RefreshData();
        }


        
        string minute;
        string second;
        int count;

        /// <summary>
        /// The message text is ignored. If Runtimeaddr is "5", point_stack is hidden; otherwise the
        /// method always ends with point_stack visible and 0 sent under "Loading".
        /// </summary>
        void viewdatapee(string msg)
        {
            if (mDeviceModel.Runtimeaddr == "5")
            {
                point_stack.IsVisible = false;
                return;
            }
            else
            {
                if (inputcache.Count == 0)
                {
                    point_stack.IsVisible = false;
                }
                else
                {
                    point_stack.IsVisible = false;
                    Messenger.Default.Send(1, "Loading");
                }
                point_stack.IsVisible = true;
                Messenger.Default.Send(0, "Loading");
            }
        }
        /// <summary>
        /// Needs a nonempty Run_data_190 and a nonzero Get_Runtime_190. In the data, fields are
        /// tagged from 23 down to 1, as &lt;.tN.&gt; time, &lt;.tdN.&gt; jr time and &lt;.aN.&gt;
        /// action. A field's value is the text between its tag and the next lower tag.
        /// </summary>
        private async Task RefreshData()
        {
            if (GlobalSettings.Run_data_190 != "" && GlobalSettings.Get_Runtime_190 != 0x00)
            {
                string data_190 = GlobalSettings.Run_data_190;
                string[] timearr = { "<.t23.>", "<.t22.>", "<.t21.>", "<.t20.>", "<.t19.>", "<.t18.>", "<.t17.>", "<.t16.>", "<.t15.>", "<.t14.>", "<.t13.>", "<.t12.>", "<.t11.>",
                                     "<.t10.>", "<.t9.>", "<.t8.>", "<.t7.>", "<.t6.>", "<.t5.>", "<.t4.>", "<.t3.>", "<.t2.>", "<.t1.>",};
                string[] jrtimearr = { "<.td23.>", "<.td22.>", "<.td21.>", "<.td20.>", "<.td19.>", "<.td18.>", "<.td17.>", "<.td16.>", "<.td15.>", "<.td14.>", "<.td13.>", "<.td12.>", "<.td11.>",
                                     "<.td10.>", "<.td9.>", "<.td8.>", "<.td7.>", "<.td6.>", "<.td5.>", "<.td4.>", "<.td3.>", "<.td2.>", "<.td1.>",};
                string[] acttionarr = { "<.a23.>", "<.a22.>", "<.a21.>", "<.a20.>", "<.a19.>", "<.a18.>", "<.a17.>", "<.a16.>", "<.a15.>", "<.a14.>", "<.a13.>", "<.a12.>", "<.a11.>",
                                     "<.a10.>", "<.a9.>", "<.a8.>", "<.a7.>", "<.a6.>", "<.a5.>", "<.a4.>", "<.a3.>", "<.a2.>", "<.a1.>",};
                // Starts at 23 and drops by one for each time field that holds "0".
                int index = 23;
                points.Clear();
                // i runs from 0 to 21, pairing tag i with tag i+1, so it covers fields 23 down to
                // 2.
                for (int i = 0; i < timearr.Length - 1; i++)
                {
                    // RemoveEmptyEntries drops empty pieces, and [1] takes the second piece. A tag
                    // that is absent leaves a single piece, and indexing [1] then throws. Example:
                    // "x<.t23.>30<.t22.>…" splits on <.t23.> into "x" and "30<.t22.>…". That tail,
                    // split on <.t22.>, gives "30" as time_arr[0].
                    string[] time_arr = (data_190.Split(new string[1] { timearr[i] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { timearr[i + 1] }, StringSplitOptions.RemoveEmptyEntries);
                    string[] jr_time_arr = (data_190.Split(new string[1] { jrtimearr[i] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { jrtimearr[i + 1] }, StringSplitOptions.RemoveEmptyEntries);
                    string[] action_arr = (data_190.Split(new string[1] { acttionarr[i] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { acttionarr[i + 1] }, StringSplitOptions.RemoveEmptyEntries);
                    if (time_arr[0] == "0")
                    {
                        index--;
                    }
                    // Holds only at i = 21 when exactly one zero time was met among the 22 fields
                    // read. In that case a row numbered 22 is added here, in addition to the row
                    // added below.
                    if (index == i + 1 && index == 22)
                    {
                        if (time_arr[0] != "0")
                        {
                            points.Add(new waterPoint(index, action_arr[0] == "1" ? "开" : "关", time_arr[0], time_arr[0].Equals("-1") ? "" : jr_time_arr[0]));
                        }
                    }
                    if (time_arr[0] != "0")
                    {
                        // Row numbers follow the loop position, not the tag, so tag 23 at i = 0
                        // becomes row 1. Action "1" becomes "开" and anything else becomes "关". A
                        // time of "-1" shows an empty jr time.
                        points.Add(new waterPoint(i + 1, action_arr[0] == "1" ? "开" : "关", time_arr[0], time_arr[0].Equals("-1") ? "" : jr_time_arr[0]));
                    }
                }
                // Tests the piece count of a split on timearr[0], the <.t23.> tag. With 0 or 1
                // pieces, no tail row is added.
                if (data_190.Split(new string[1] { timearr[0] }, StringSplitOptions.RemoveEmptyEntries).Length == 1 || data_190.Split(new string[1] { timearr[0] }, StringSplitOptions.RemoveEmptyEntries).Length == 0)
                {
                    
                }
                else
                {
                    // The tail row is numbered index + 1 and is added only while index stays above
                    // 0 after this decrement.
                    index--;
                    if (index > 0)
                    {
                        // Reads the text after <.t23.> up to the next "<". The jr time reads the
                        // text after <.td23.> up to <.t22.>.
                        string[] time_arr = (data_190.Split(new string[1] { timearr[0] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { "<" }, StringSplitOptions.RemoveEmptyEntries);
                        string[] jr_time_arr = (data_190.Split(new string[1] { jrtimearr[0] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { timearr[1] }, StringSplitOptions.RemoveEmptyEntries);

                        string[] action_arr = (data_190.Split(new string[1] { acttionarr[0] }, StringSplitOptions.RemoveEmptyEntries)[1]).Split(new string[1] { "<" }, StringSplitOptions.RemoveEmptyEntries);
                        if (time_arr[0] != "0") {
                            points.Add(new waterPoint(index + 1, action_arr[0] == "1" ? "开" : "关", time_arr[0], time_arr[0].Equals("-1") ? "" : jr_time_arr[0]));
                        }
                    }
                }
                // When rows were parsed, point_stack ends visible. With none, it collapses to
                // height 0 and is hidden.
                if (points.Count > 0)
                {
                    if (inputcache.Count == 0)
                    {
                        point_stack.IsVisible = false;
                    }
                    else
                    {
                        point_stack.IsVisible = false;
                        Messenger.Default.Send(1, "Loading");
                    }
                    point_stack.IsVisible = true;
                    Messenger.Default.Send(0, "Loading");
                }
                else
                {
                    Messenger.Default.Send(0, "Loading");
                    point_stack.HeightRequest = 0;
                    point_stack.IsVisible = false;
                }
            }
            else
            {
                Messenger.Default.Send(0, "Loading");
            }
            // Runs whether or not parsing happened, so the labels always reflect mDeviceModel.
            xunhuan_time.Text = mDeviceModel.Runtimexhszq;
            rushen_time.Text = mDeviceModel.Runtimelsj;
            more_point_listview.ItemsSource = mDeviceModel.Wterpoints;
            // This is the field count. The local count in MoreInput_Tapped shadows it and does not
            // change it.
            if (count == 0)
                rushenindex = "5";

            lbl_xunhuan.Text = "浇" + mDeviceModel.Runtimejd + "x" + mDeviceModel.Runtimeyxsj + "分钟";
            lbl_rushen.Text = "渗" + mDeviceModel.Runtimerltimes + "x" + mDeviceModel.Runtimerlsj + "分钟";

            // When Runtimeaddr is "9", the buttons and the time picker are hidden.
            if (mDeviceModel.Runtimeaddr.Equals("9"))
            {
                stack_btn.IsVisible = false;
                new_timepicker.IsVisible = false;
            }
            else
            {
                stack_btn.IsVisible = true;
                new_timepicker.IsVisible = true;
            }
        }

        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The address bytes are turned into hex digits and parsed in base 16. Example: bytes 00 03
        /// become "00-03", then "0003", then 3. Unless it returns early, the method always hides
        /// inputStack.
        /// </summary>
        async private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            //判断设备地址，只有3才有8组可用，因此只有设备地址为3时才增加更多循环功能。
            if (Convert.ToInt32(BitConverter.ToString(DeviceData.GetAddress()).Replace("-", ""), 16) == 3)
            {
                //part1:判断用户输入是否只是新增(都为空)
                if (string.IsNullOrEmpty(entry_timelen.Text))
                {
                    await DisplayAlert("温馨提示", "批量输入：正整数可用，用“，”逗号分隔（控制点请阅读说明书）", "OK");
                    return;
                }
                // disabled_points is matched with commas on both sides, so ",1," does not match
                // inside ",11,". The check uses the trimmed text, but rushenindex keeps the
                // untrimmed text.
                if (mDeviceModel.disabled_points.Contains("," + entry_timelen.Text.Trim() + ",") == true)
                {
                    await DisplayAlert("温馨提示", "该控制点不可用，请参考控制点图的可用状态", "OK");
                    return;
                }
                else
                {
                    rushenindex = entry_timelen.Text;
                    await DisplayAlert("设置提示", "控制点" + entry_timelen.Text + "已准备", "OK");
                }
            }
            else
            {
                await DisplayAlert("温馨提示", "仅支持集中式控制器。", "OK");
                inputStack.IsVisible = false;
                inputStack.IsEnabled = false;
            }
            inputStack.IsVisible = false;
            inputStack.IsEnabled = false;
        }

        void Entry_Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            inputStack.IsVisible = false;
            inputStack.IsEnabled = false;
        }

        void AddPoint_Tapped(System.Object sender, System.EventArgs e)
        {
            // For any address other than 3, tapping does nothing.
            if (Convert.ToInt32(BitConverter.ToString(DeviceData.GetAddress()).Replace("-", ""), 16) == 3)
            {
                inputStack.IsVisible = true;
                inputStack.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pieces are not trimmed, so typing "3, 4" checks ", 4," as its second piece.
        /// </summary>
        async void MoreConfirmButton_Clicked(System.Object sender, System.EventArgs e)
        {
            //判断用户输入是否合法(非空，每次只能输入1组)
            string[] userInput = (entry_timelen.Text ?? string.Empty).Split(',');
            #region 判断批量输入的控制点是否合法，需要参考条件①不可用控制点不能批量选中。②连续控制点只能输入起始点，结束点需要填写大于的数值，非连续控制点可以只写1个点，也可以写多个点。
            // Splitting an empty entry gives one empty string, and that array is what goes into
            // inputcache here.
            if (string.IsNullOrEmpty(entry_timelen.Text))
            {
                rushenindex = "5";
                inputcache.Add(userInput);

                point_stack.IsVisible = false;
                point_stack.IsEnabled = false;
                Messenger.Default.Send(0, "Loading");
                return;
            }
            if (entry_timelen.Text.Contains(",") == false)
            {
                if (mDeviceModel.disabled_points.Contains("," + userInput[0] + ",") == true)
                {
                    await DisplayAlert("温馨提示", "该控制点不可用，请参考控制点图的可用状态", "OK");
                    return;
                }
            }
            else
            {
                for (int i = 0; i <= userInput.Length - 1; i++)
                {
                    if (mDeviceModel.disabled_points.Contains("," + userInput[i] + ",") == true)
                    {
                        await DisplayAlert("温馨提示", "第" + (i + 1) + "个控制点" + userInput[i] + "不可用，请参考控制点图的可用状态。", "OK");
                        return;
                    }
                }
            }
            #endregion
            rushenindex = entry_timelen.Text;
            // Sends only while the field count is 0. It selects branch 2, then hides point_stack
            // once loopSetting completes.
            if (count == 0)
            {
                send_type = 2;
                await loopSetting();
                point_stack.IsVisible = false;
                point_stack.IsEnabled = false;
            }
        }

        //可用控制点都需要使用复选框来选中已经使用的控制点
        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判断控制点是否可用,可用才显示,不可用的控制点禁止选中
            if (mDeviceModel.disabled_points.Contains("," + (e.CurrentSelection.FirstOrDefault() as controlPoint)?.text + ",") == true)
            {
                // The text checked is null when nothing is selected, so the check becomes ",,".
                rushenindex = "";
                return;
            }
            // With no selection, the ?. makes the result null. entry_timelen is then cleared, and
            // Entry_Confirm_Clicked shows its empty-input alert. The handler is called without
            // being awaited.
            rushenindex = (e.CurrentSelection.FirstOrDefault() as controlPoint)?.text.ToString();
            entry_timelen.Text = rushenindex;
            Entry_Confirm_Clicked(null, null);
        }

        /// <summary>
        /// Rebuilds the selection grid and clears the parsed rows and input cache.
        /// </summary>
        private void MoreInput_Tapped(object sender, EventArgs e)
        {
            inputcache.Clear();
            Messenger.Default.Send(1, "Loading");
            entry_timelen.Text = "";
            rushenindex = "5";

            inputStack.IsVisible = true;
            inputStack.IsEnabled = true;

            points.Clear();

            //遍历10*10的列表，如果不符合开始点/结束点条件表示可用，显示控制点并提供勾选；不可用的隐藏控制点
            int count = 0;
            var contPts = new List<controlPoint>();
            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    // The outer loop is x and the inner is y, so the list runs 1, 11, 21 … 91,
                    // then 2, 12, and so on. Example: x = 2, y = 3 gives 3·10 + 2 + 1 = 33.
                    count = (y * 10) + (x * 1) + 1;
                    bool isInBlackList;
                    if (mDeviceModel.disabled_points.Contains("," + Convert.ToString(count) + ",") == true)
                    {
                        isInBlackList = true;
                    }
                    else
                    {
                        isInBlackList = false;
                    }
                    var btnPt = new controlPoint { text = count, isInBlackList = isInBlackList };
                    contPts.Add(btnPt);
                }
            }
            mDeviceModel.controlPoints = contPts;
            // The 0 under "Loading" is posted to the main thread after controlPoints is replaced.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                Messenger.Default.Send(0, "Loading");
            });
        }

        /// <summary>
        /// Resets the selection to "5" and hides both panels.
        /// </summary>
        async void SlBackground_Tapped(System.Object sender, System.EventArgs e)
        {
            rushenindex = "5";

            inputcache.Clear();
            point_stack.IsVisible = false;
            point_stack.IsEnabled = false;
            inputStack.IsVisible = false;
            inputStack.IsEnabled = false;
            Messenger.Default.Send(0, "Loading");
        }

        async Task loopSetting()
        {
            switch (send_type)
            {
                // Sets send_type to 5 before calling Get_Program_Runtime(190). If that call
                // throws, send_type stays 5.
                case 0:
                    try
                    {
                        send_type = 5;
                        DeviceData.Get_Program_Runtime(190);
                    }
                    catch (Exception e)
                    {
                        new_timepicker.IsEnabled = true;
                        await Task.Delay(2000);
                        Debug.Print("Info Test:Excepton: " + e.StackTrace);
                    }
                    break;
                case 1:
                    try
                    {
                        // Sends Set_Programmjrsz with "5" and "0", waits 5.5 seconds, and only
                        // then returns send_type to 0.
                        send_type = 5;
                        DeviceData.SocketSend(Set_Programmjrsz("5", "0"));
                        Debug.Print("Socket Send Set_Program");
                        await Task.Delay(5500);
                        send_type = 0;
                    }
                    catch (Exception e)
                    {
                        new_timepicker.IsEnabled = true;
                        await Task.Delay(2000);
                        Debug.Print("Info Test:Excepton: " + e.StackTrace);
                    }
                    break;
                case 2:
                    try
                    {
                        send_type = 5;
                        // The parts come from set_signalControlTime split on commas. Exactly 17
                        // parts pass 17 arguments; any other count passes 18. Fewer than 18 parts
                        // then throws into the catch below.
                        var strarr = set_signalControlTime(mDeviceModel.Installaddr, rushen_time.Text).Split(',');
                        int clen = strarr.Length;
                        if (clen == 17)
                            DeviceData.SocketSend(Set_Programm(rushenindex == "5" ? "5k" : rushenindex, strarr[0], strarr[1], strarr[2], strarr[3], strarr[4], strarr[5], strarr[6], strarr[7], strarr[8], strarr[9], strarr[10], strarr[11], strarr[12], strarr[13],strarr[14], strarr[15], strarr[16]));
                        else
                            DeviceData.SocketSend(Set_Programm(rushenindex == "5" ? "5k" : rushenindex, strarr[0], strarr[1], strarr[2], strarr[3], strarr[4], strarr[5], strarr[6], strarr[7], strarr[8], strarr[9], strarr[10], strarr[11], strarr[12], strarr[13], strarr[14], strarr[15], strarr[16], strarr[17]));
                        Debug.Print("Socket Send Set_Program");
                        await Task.Delay(5500);
                        // The second command takes part 17 when IsFormation is true and part 18
                        // otherwise. It waits another 5.5 seconds before send_type returns to 0.
                        if (IsFormation == true)
                            DeviceData.SocketSend(Set_ProgrammjrTime(rushenindex == "5" ? "5k" : rushenindex, strarr[17]));
                        else
                            DeviceData.SocketSend(Set_ProgrammjrTime(rushenindex == "5" ? "5k" : rushenindex, strarr[18]));
                        Debug.Print("Socket Send Set_ProgramjrTime");
                        await Task.Delay(5500);
                        //执行一次先切换回去单独控制模式
                        send_type = 0;
                    }
                    catch (Exception e)
                    {
                        // Every catch in this method re-enables new_timepicker and leaves
                        // send_type at 5, so later calls return through default.
                        new_timepicker.IsEnabled = true;
                        await Task.Delay(2000);
                        Debug.Print("Info Test:Excepton: " + e.StackTrace);
                    }
                    break;
                default:
                    return;
            }
        }

        private void rushen_time_Focused(object sender, FocusEventArgs e)
        {
            // In this file, only the catch blocks of loopSetting set it back to enabled.
            new_timepicker.IsEnabled = false;
        }
    }

    /// <summary>
    /// One parsed row: jd is the row number, st is "开" or "关", and timelen and jr_timelen are text
    /// cut from the runtime data. st must not be null.
    /// </summary>
    public class waterPoint
    {
        public int jd { get; set; }
        public string st { get; set; }
        public string timelen { get; set; }
        public string jr_timelen { get; set; }
        public waterPoint(int jd, string st, string timelen, string jr_timelen)
        {
            this.jd = jd;
            this.st = st ?? throw new ArgumentNullException(nameof(st));
            this.timelen = timelen;
            this.jr_timelen = jr_timelen;
        }
    }
    //被批量输入界面绑定的选项视图模型
    public class controlPoint
    {
        /// <summary>
        /// The grid number from MoreInput_Tapped, 1 to 100. isInBlackList is set when
        /// disabled_points contains the number wrapped in commas.
        /// </summary>
        public int text { get; set; }
        public bool isInBlackList { get; set; }
    }
}
