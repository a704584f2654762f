/*
 * Lets the user build the list of valve control points for a program and give each one an open
 * duration and optional seep settings, then returns the result to the caller through
 * IDataReturnBack. The constructor loads the caller's existing points, and OnAppearing fetches
 * every control point the device has from the API. The add, remove and bulk-duration overlays all
 * change m_finalSelectPoints and the "DeviceCode,Register" key dictionary together. That keeps the
 * add dialog from offering points that are already chosen. The back button sends back only the
 * points whose OpenSpan is nonzero.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
        private int m_deviceId;
        private IDataReturnBack m_parentBackData;
        /// <summary>
        /// Filled only by RequestControlPointData; AddPoint_Tapped filters this full set against
        /// the chosen keys.
        /// </summary>
        private List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();//设备阀门测点 原始数据
        /// <summary>
        /// Tells ConfirmButton_Clicked which value the shared time picker sets: 0 is the cycle
        /// time, 1 is the seep time and 2 is the current point's open duration.
        /// </summary>
        private int m_bStartClick;
        TimeSpan xunhuan_timespan;
        TimeSpan rishen_timespan;

        List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();//多选控制点
        List<ProgramValvePointModel> m_finalSelectPoints = new List<ProgramValvePointModel>();//最后显示的控制点
        /// <summary>
        /// Only the keys matter, as "DeviceCode,Register" membership tests; values are null for
        /// points from the constructor and the device point for points added later.
        /// </summary>
        readonly System.Collections.Concurrent.ConcurrentDictionary<string, SFJDevicePoint> m_finalSelectDicControlPoint = new System.Collections.Concurrent.ConcurrentDictionary<string, SFJDevicePoint>();//最后显示的控制点
        /// <summary>
        /// The point whose seep popup was opened last; RushenSetting_Clicked and
        /// ConfirmButton_Clicked write into it.
        /// </summary>
        ProgramValvePointModel m_currentRoundPoint;//保存的首部数据
        public ProgramTimeLenPage(int devId, IDataReturnBack dataReturn, List<ProgramValvePoint> valvePoints)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_parentBackData = dataReturn;
            if (valvePoints != null)
            {
                foreach (ProgramValvePoint point in valvePoints)
                {
                    m_finalSelectPoints.Add(new ProgramValvePointModel()
                    {
                        Name = point.Name,
                        Register = point.Register,
                        DeviceCode = point.DeviceCode,
                        DeviceName = point.DeviceName,
                        OpenSpan = point.OpenSpan,
                        Seep = point.Seep,
                        SeepSpan = point.SeepSpan,
                        CycleRun = point.CycleRun,
                    });
                    // The key format here must match the one built in Entry_Confirm_Clicked,
                    // AddPoint_Tapped and RemovePoin_Tapped, or points already chosen would show
                    // up again as available.
                    m_finalSelectDicControlPoint.TryAdd(point.DeviceCode + "," + point.Register, null);
                }
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page appears, so the device's point list is fetched again after
            // returning from another page.
            await RequestControlPointData(m_deviceId);
            if (m_finalSelectPoints.Count > 0)
            {
                // ItemsSource is set only when there are points, so an empty list leaves the
                // ListView unbound until something is added.
                listview_timelen.ItemsSource = m_finalSelectPoints;
            }
        }
        public async System.Threading.Tasks.Task RequestControlPointData(int id)
        {
            try
            {
                ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                // Status 0 means success; any other status shows the server's message and keeps
                // the previous m_orgPointList.
                if (result.Status == 0)
                {
                    if (null != result.Result)
                    {
                        // The list is replaced only when the result is really an array of points;
                        // a null or other result keeps the earlier list.
                        if (result.Result is SFJDevicePoint[] points)
                        {
                            m_orgPointList = points.ToList();
                        }                        
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {                
                // Every exception, including a failure to parse the response, ends up as this one
                // network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Builds the data sent back to the caller and leaves the page, with two cancel paths that
        /// behave differently.
        /// </summary>
        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            List<ProgramValvePoint> backSelectPoints = new List<ProgramValvePoint>();
            if (m_finalSelectPoints != null && m_finalSelectPoints.Count > 0)
            {            
                // If the user cancels here the page still closes, but ObjectDataReturn is not set,
                // so the caller keeps its previous data.
                if (await DisplayAlert(string.Empty, "是否保存设备控制点设置?", "确定", "取消"))
                {
                    foreach (ProgramValvePointModel item in m_finalSelectPoints)
                    {
                        // Points with no open duration are dropped. Points just added from the
                        // dialog start at 0, so they are dropped unless a duration was set for
                        // them.
                        if(item.OpenSpan != 0)
                        {
                            ProgramValvePoint point = new ProgramValvePoint()
                            {                              
                                Name = item.Name,
                                Register = item.Register,
                                DeviceCode = item.DeviceCode,
                                DeviceName = item.DeviceName,
                                OpenSpan = item.OpenSpan,
                                Seep = item.Seep,
                                SeepSpan = item.SeepSpan,
                                CycleRun = item.CycleRun,
                            };
                            backSelectPoints.Add(point);
                        }
                        
                    }

                    m_parentBackData.ObjectDataReturn = backSelectPoints;
                }
            }
            else
            {
                // With no points, choosing confirm returns an empty list, and choosing cancel
                // stays on the page because of the return below.
                if (await DisplayAlert(string.Empty, "控制点暂无设置是否保存", "确定", "取消"))
                {
                    m_parentBackData.ObjectDataReturn = backSelectPoints;
                }
                else
                {
                    return;
                }
            }
            await Navigation.PopAsync();
        }

        private void Rushen_Clicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the row's ProgramValvePointModel, which is the
            // same object held in m_finalSelectPoints, so changes made through it change the list.
            ProgramValvePointModel point = (sender as ImageButton).BindingContext as ProgramValvePointModel;
            if (point != null)
            {
               // Matches on Register only; if the tapped point has the same register as the stored
               // one, the stored reference is kept.
               if(m_currentRoundPoint == null || m_currentRoundPoint.Register != point.Register)
               {
                    m_currentRoundPoint = point;
               }

                lbl_rushen_poptitle.Text = m_currentRoundPoint.Name;//设置当前点的名称
            }

            ShowPopViews(true);
        }
        private void RushenSetting_Clicked(object sender, EventArgs e)
        {
            // Only the confirm button writes the values; any other sender just closes the popup.
            if(sender as Button == BtnRushen_Confirm)
            {
                if(m_currentRoundPoint != null)
                {
                    m_currentRoundPoint.Seep = 1;
                    // Convert.ToInt32 rounds TotalMinutes to the nearest whole number, so a picked
                    // 01:30 gives CycleRun 90. If no time was ever picked, the value is
                    // TimeSpan.Zero, which gives 0.
                    m_currentRoundPoint.CycleRun = Convert.ToInt32(xunhuan_timespan.TotalMinutes);
                    m_currentRoundPoint.SeepSpan = Convert.ToInt32(rishen_timespan.TotalMinutes);
                }
            }
            ShowPopViews(false);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ShowPopViews(bool bshow)
        {
            if(bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
            // The time picker overlay is hidden whether the popup is being shown or hidden.
            customView.IsVisible = false;
        }
        /// <summary>
        /// Tapping the dimmed background closes every overlay at once: the popup, the picker, the
        /// add-point list and the bulk-input box.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            pop_view.IsVisible = false;
            customView.IsVisible = false;

            point_stack.IsVisible = false;
            inputStack.IsVisible = false;
        }
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // Reads the picked value once; m_bStartClick, set by the entry that opened the picker,
            // decides where it goes.
            TimeSpan sp = new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                ShowRushenTimePicker(false);
                xunhuan_timespan = sp;
                // The hh format shows only the hours part, while the label shows total minutes;
                // for example, 2:05 shows "02:05" and "125".
                xunhuan_time.Text = sp.ToString(@"hh\:mm");
                lbl_xunhuan.Text = sp.TotalMinutes.ToString();
            }
            else if (m_bStartClick == 1)
            {
                ShowRushenTimePicker(false);
                rishen_timespan = sp;
                rushen_time.Text = sp.ToString(@"hh\:mm");
                lbl_rushen.Text = sp.TotalMinutes.ToString();
            }
            else if(m_bStartClick == 2)
            {
                ShowTimePicker(false);
                //sp时间赋值
                if(sender as Button != null)
                {
                    // The duration is written into the shared point object, so the row bound to it
                    // changes too.
                    if(m_currentRoundPoint != null)
                    {
                        m_currentRoundPoint.OpenSpan = Convert.ToInt32(sp.TotalMinutes);
                    }
                }
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // The duration picker starts at zero, while the seep picker below starts at the
                // current time of day.
                new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
            pop_view.IsVisible = false;
        }
        private void ShowRushenTimePicker(bool bshow)
        {
            if (bshow)
            {
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // Round-tripping through the "HH:mm:ss" format keeps only the time of day,
                // dropping the date and any fraction of a second.
                new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                new_timepicker.IsInitTimePicker = true;
            }            
            else
            {
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }


        private  void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }
        /// <summary>
        /// Shared focus handler for both time entries. It hides the soft keyboard and opens the
        /// picker instead, then records which entry it came from so the confirm button writes the
        /// right field.
        /// </summary>
        private void rushen_time_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowRushenTimePicker(true);
            if(sender as CustomEntry != null)
            {
                if ((CustomEntry)sender == xunhuan_time)
                {
                    m_bStartClick = 0;
                }
                else if ((CustomEntry)sender == rushen_time)
                {
                    m_bStartClick = 1;
                }
            }
        }

        /// <summary>
        /// Keeps m_selectPoints in step with the checkboxes in the add-point list; the list is
        /// cleared when the dialog closes either way.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.BindingContext is SFJDevicePoint point)
            {
                //点击了选中设备按钮
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(point);
                }
                else
                {
                    m_selectPoints.Remove(point);
                }
            }
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                ProgramValvePointModel point = null;
                foreach (SFJDevicePoint p in m_selectPoints)
                {
                    // New rows start with OpenSpan, Seep, SeepSpan and CycleRun at their default
                    // values until they are set.
                    point = new ProgramValvePointModel()
                    {
                        Name = p.Name,
                        Register = p.Register,
                        DeviceCode = p.DeviceCode,
                        DeviceName = p.DeviceName,                        
                    };
                    m_finalSelectPoints.Add(point);
                    // TryAdd leaves an existing key unchanged, but the list above still gets the
                    // row even if its key is already there.
                    m_finalSelectDicControlPoint.TryAdd(p.DeviceCode + "," + p.Register, p);
                }

                // List<T> does not raise change notifications, so the ListView only shows the new
                // rows after ItemsSource is set to null and then set again.
                listview_timelen.ItemsSource= null;
                listview_timelen.ItemsSource = m_finalSelectPoints;
            }

            m_selectPoints.Clear();
            ShowPointDataView(false);
        }
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }
        private void ShowPointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_btn.IsVisible = true;
                point_stack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                point_stack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }
        /// <summary>
        /// Closes any open panel, then opens the add list showing only device points not already
        /// chosen. For example, with the key "dev1,5" in the dictionary, the point with DeviceCode
        /// dev1 and Register 5 is left out.
        /// </summary>
        private void AddPoint_Tapped(object sender, EventArgs e)
        {
            ShowPointDataView(false);
            ShowInputView(false);
            ShowPointDataView(true);

            more_point_listview.ItemsSource = null;
            if(m_finalSelectPoints.Count > 0)
            {
                List<SFJDevicePoint> leftpoints = new List<SFJDevicePoint>();
                foreach(SFJDevicePoint item in m_orgPointList)
                {
                    if(!m_finalSelectDicControlPoint.Keys.Contains(item.DeviceCode + "," + item.Register))
                    {
                        leftpoints.Add(item);
                    }
                }
                more_point_listview.ItemsSource = leftpoints;
            }
            else
            {
               more_point_listview.ItemsSource = m_orgPointList;
            }                      
        }
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused before any change is made.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Relies on the button sitting directly inside a StackLayout that is the ViewCell's
            // view.
            ViewCell viewCell = (((sender as ImageButton).Parent as StackLayout).Parent) as ViewCell;
            if (viewCell != null)
            {
                ProgramValvePointModel point = viewCell.BindingContext as ProgramValvePointModel;
                if(await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否"))
                {
                    if(m_finalSelectPoints.Contains(point))
                    {
                        m_finalSelectPoints.Remove(point);
                        // The key is removed along with the row, so the point appears again in the
                        // add dialog.
                        m_finalSelectDicControlPoint.TryRemove(point.DeviceCode + "," + point.Register, out _);
                        listview_timelen.ItemsSource = null;
                        // The ItemsSource is reset for the same reason as when points are added.
                        listview_timelen.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
                
            }
        }

        private void MoreInput_Tapped(object sender, EventArgs e)
        {
            ShowInputView(true);
        }

        private void ShowInputView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            inputStack.IsVisible = bShow;
        }

        /// <summary>
        /// Sets the typed duration on every chosen point at once, overwriting any durations set one
        /// by one.
        /// </summary>
        private void MoreConfirmButton_Clicked(object sender, EventArgs e)
        {
            string x = entry_timelen.Text;
            if(!string.IsNullOrEmpty(x) && BitUtils.IsNumeric(x))
            {
                int timelen = Convert.ToInt32(x);

                // Zero is rejected with the same message as text that is not a number; the input
                // box stays open so the user can try again.
                if(timelen == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("时长输入有误，请重新输入大于0正整数");
                    return;
                }

                foreach (ProgramValvePointModel p in m_finalSelectPoints)
                {
                    p.OpenSpan = timelen;
                }
                // The overlay closes only after a valid value has been applied.
                ShowInputView(false);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("时长输入有误，请重新输入大于0正整数");
            }
        }
    }
}
