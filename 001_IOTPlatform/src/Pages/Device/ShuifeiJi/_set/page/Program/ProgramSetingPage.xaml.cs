/*
 * Loads a device's programs of two kinds from the API and lists them, lets the user open or add a
 * program, and switches a program's status from its checkbox. RequestData clears the list, shows
 * the busy indicator and picks the round or common loader by the selected segment. Each loader
 * maps API records into SFJRoundingComminProgramModel items tagged with ProgramType and binds the
 * list on the main thread. Tapping an item opens the matching detail page by ProgramType, and the
 * add popup's choices push the add pages; every pushed page receives the device id and this page.
 * The checkbox handler rebuilds the full program with the other status, PUTs it, and updates the
 * item only on success.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.page;
using IOTPlatform.Pages.Setting;
using IOTPlatform.Services;
using Plugin.Segmented.Event;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Guards the back action: once the page has been popped this stays true, so further back
        /// taps do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Device id passed to every API call and to each page pushed from here.
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// Selected segment index: 1 loads round programs, and any other value loads common
        /// programs, including the default 0 before any segment is chosen.
        /// </summary>
        private int m_currentSegment;

        public ProgramSetingPage(int devId)
        {
            InitializeComponent();

            // Black at 0.7 alpha, so the popup backdrop dims the page behind it without hiding it.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            // Starts true so the first OnAppearing loads the list; this page never clears it
            // itself.
            IsDataReUpdate = true;
        }
        /// <summary>
        /// 翻页的时候，更新数据
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        /// <summary>
        /// Runs on every appearance, including return from a pushed detail or add page, so the list
        /// is reloaded whenever the flag is still true.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            //只有在需要更新的时候，才调用
            if (IsDataReUpdate)
            {
                await RequestData();
            }
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Lock plus flag make the pop happen at most once per page instance, even if two taps
            // arrive close together.
            lock(this)
            {
                if (!m_disposed)
                {
                    //数据返回上一页
                    Navigation.PopAsync();
                    // Set after the pop call starts, so any later tap sees it under the same lock
                    // and skips.
                    m_disposed = true;
                }
            }

        }
        /// <summary>
        /// The new index is stored before reloading, because RequestData reads m_currentSegment to
        /// pick the loader.
        /// </summary>
        private async void SegmentedControl_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            //加载数据
            m_currentSegment = e.NewValue;
            await RequestData();
        }
        /// <summary>
        /// 根据所选的方案类型请求数据
        /// </summary>
        /// <returns></returns>
        async Task RequestData()
        {
            // Clears the old items first, so the other kind's programs are not shown while the new
            // request runs; if the request fails or returns nothing, the list stays empty.
            lvw_program.ItemsSource = null;

            indicator.IsRunning = true;
            indicator.IsVisible = true;

            // Segment 1 maps to round programs, which the loader tags ProgramType 0, while segment
            // 0 gives common programs tagged ProgramType 1.
            if (m_currentSegment == 1)
            {
                //轮灌
                await RequestRoundProgramData();
            }
            else
            {
                await RequestCommonProgramData();
            }
        }
        /// <summary>
        /// 点击后方案修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LvwDevices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast yields null for anything that is not a program model, and then only the
            // selection reset below runs.
            var roundingComminProgramModel = e.Item as SFJRoundingComminProgramModel;
            if (roundingComminProgramModel != null)
            {
                // ProgramType 0 was set by the round loader, so round items open the round page
                // and all others open the common page; both receive this page.
                if (roundingComminProgramModel.ProgramType == 0)
                    Navigation.PushAsync(new ProgramRoundInfoPage(m_deviceId, roundingComminProgramModel,this));
                else
                    Navigation.PushAsync(new ProgramCommonInfoPage(m_deviceId, roundingComminProgramModel,this));
            }
            //取消选中
            lvw_program.SelectedItem = null;

        }
        /// <summary>
        /// 轮灌方案数据
        /// </summary>
        /// <returns></returns>
        public async Task RequestRoundProgramData()
        {
            try
            {
                // Status 0 counts as success; any other status shows result.Msg as a toast and
                // binds nothing.
                ArrayResult<RoundingProgram> result = await ApiClient.GetInstance().GetWaterFertilizerRoundProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var datas = result.Result;
                    // A null Result leaves the list empty, since it was cleared in RequestData.
                    if (datas != null)
                    {
                        List<SFJRoundingComminProgramModel> programList = new List<SFJRoundingComminProgramModel>();
                        foreach (var item in datas)
                        {
                            // StartDate is parsed and reformatted to date only, e.g. a value with
                            // a time part becomes "2024-05-01"; a null value gives "0001-01-01",
                            // and an unparsable one throws into the catch below.
                            SFJRoundingComminProgramModel roundingComminProgramModel = new SFJRoundingComminProgramModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                TriggerMode = item.TriggerMode,
                                StartDate = Convert.ToDateTime(item.StartDate).ToString("yyyy-MM-dd"),
                                StartTime = item.StartTime,
                                TriggerPoints = item.TriggerPoints,
                                StartValue = item.StartValue,
                                StopValue = item.StopValue,
                                MaxV = item.MaxV,
                                CycleCount = item.CycleCount,
                                CycleInterval = item.CycleInterval,
                                RainStop = item.RainStop,
                                FormulaId = item.FormulaId,
                                Status = item.Status,
                                ProgramType = 0                                

                            };
                            programList.Add(roundingComminProgramModel);
                        }

                        //防止跨线程访问ui，崩溃掉
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The assignment is posted to the main thread because the awaited call
                            // may resume on another thread.
                            lvw_program.ItemsSource = programList;
                        }); 
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                // Hides the indicator and shows the generic network message for any exception,
                // including a failed parse or mapping.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Reached after success, an API error status, and a caught exception alike, so the
            // indicator ends hidden on every path.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
        /// <summary>
        /// 普通方案
        /// </summary>
        /// <returns></returns>
        public async Task RequestCommonProgramData()
        {
            try
            {
                // Same flow as the round loader, but it maps timing, open times and valve points
                // instead of date and cycle fields, and tags items ProgramType 1.
                ArrayResult<SFJCommonProgram> result = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var datas = result.Result;
                    if (datas != null)
                    {
                        List<SFJRoundingComminProgramModel> programList = new List<SFJRoundingComminProgramModel>();
                        foreach (var item in datas)
                        {
                            SFJRoundingComminProgramModel roundingComminProgramModel = new SFJRoundingComminProgramModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                TriggerMode = item.TriggerMode,
                                TimingMode = item.TimingMode,
                                OpenTimes = item.OpenTimes,
                                TriggerPoints = item.TriggerPoints,
                                StartValue = item.StartValue,
                                StopValue = item.StopValue,
                                MaxV = item.MaxV,
                                RainStop = item.RainStop,
                                FormulaId = item.FormulaId,
                                Status = item.Status,
                                ValvePoints = item.ValvePoints,
                                ProgramType = 1

                            };
                            // Items keep the API order.
                            programList.Add(roundingComminProgramModel);
                        }
                        //防止跨线程访问ui，崩溃掉
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lvw_program.ItemsSource = programList;
                        });         
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
        /// <summary>
        /// 普通方案添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Normal_Tapped(object sender, EventArgs e)
        {
            // Hides the popup before pushing, so it is already closed when the user returns.
            ShowPopView(false);
            Navigation.PushAsync(new AddProgramPTPage(m_deviceId,this));
        }
        /// <summary>
        /// 轮灌方案添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LunGuan_Tapped(object sender, EventArgs e)
        {
            // The round add page also gets this page, the same as the common add page.
            ShowPopView(false);
            Navigation.PushAsync(new AddProgramLGPage(m_deviceId,this));
        }
        /// <summary>
        /// 添加方案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddProgram_Tapped(object sender, EventArgs e)
        {
            // Only shows the popup layer; the Normal and LunGuan handlers do the navigation.
            ShowPopView(true);
        }
        /// <summary>
        /// 显示/隐藏添加方案弹出层
        /// </summary>
        /// <param name="bShow"></param>
        private void ShowPopView(bool bShow)
        {
            // All three elements toggle together, so the backdrop, the group view and its grid are
            // shown or hidden as one layer.
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            groupGrid.IsVisible = bShow;
        }
        /// <summary>
        /// 点击背景隐藏弹出层
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
           // Tapping the dimmed backdrop closes the popup without adding anything.
           ShowPopView(false);
        }

        /// <summary>
        /// The sender is the tapped StackLayout in the item template, whose BindingContext is the
        /// row's program model.
        /// </summary>
        private async void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            StackLayout sl = sender as StackLayout;
            if (sl != null)
            {
                SFJRoundingComminProgramModel itemModel = sl.BindingContext as SFJRoundingComminProgramModel;
                if (itemModel != null)
                {
                    try
                    {
                        // The new status is the opposite of BStatus: an item with BStatus true
                        // sends 0, otherwise 1, and ProgramType picks the round or common
                        // endpoint.
                        if (itemModel.ProgramType == 0)
                        {
                            //轮灌
                            await ModifyRoundingProgram(itemModel, itemModel.BStatus == true ? 0 : 1);
                        }
                        else
                        {
                            //普通方案
                            await ModifyCommonProgram(itemModel, itemModel.BStatus == true ? 0 : 1);
                        }
                    }
                    catch (Exception exp)
                    {
                        // Both modify methods catch their own exceptions, so this only covers
                        // failures outside them.
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }

                }
            }

        }
        async Task ModifyCommonProgram(SFJRoundingComminProgramModel itemModel,int status)
        {
            try
            {
                // The whole program is rebuilt from the item because the PUT sends every field;
                // only Status differs from what was loaded.
                SFJCommonProgram program = new SFJCommonProgram { Id = itemModel.Id,
                    Name = itemModel.Name,
                    TriggerMode = itemModel.TriggerMode,
                    TimingMode = itemModel.TimingMode,
                    OpenTimes = itemModel.OpenTimes,
                    TriggerPoints = itemModel.TriggerPoints,
                    StartValue = itemModel.StartValue,
                    StopValue = itemModel.StopValue,
                    MaxV = itemModel.MaxV,
                    RainStop = itemModel.RainStop,
                    FormulaId = itemModel.FormulaId,
                    Status = status,
                    ValvePoints = itemModel.ValvePoints
                };

                //设置方案
                var result = await ApiClient.GetInstance().PutCommonProgramDataAsync(m_deviceId, itemModel.Id, program);
                // Status 0 means the server accepted the change.
                if (result.Status == 0)
                {
                    // The local Status changes only after success, so a rejected or failed request
                    // leaves the row as it was.
                    itemModel.Status = status;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }
        async Task ModifyRoundingProgram(SFJRoundingComminProgramModel itemModel, int status)
        {
            try
            {
                // StartDate is sent back in the date-only form the round loader produced, not the
                // raw value from the API.
                RoundingProgram program = new RoundingProgram
                {
                    Id = itemModel.Id,
                    Name = itemModel.Name,
                    TriggerMode = itemModel.TriggerMode,
                    StartDate = itemModel.StartDate,
                    StartTime = itemModel.StartTime,
                    TriggerPoints = itemModel.TriggerPoints,
                    StartValue = itemModel.StartValue,
                    StopValue = itemModel.StopValue,
                    MaxV = itemModel.MaxV,
                    CycleCount = itemModel.CycleCount,
                    CycleInterval = itemModel.CycleInterval,
                    FormulaId = itemModel.FormulaId,
                    Status = status,
                    RainStop = itemModel.RainStop
                };

                //设置方案
                var result = await ApiClient.GetInstance().PutRoundProgramDataAsync(m_deviceId, itemModel.Id, program);
                // On a non-zero status the item is left unchanged and the server message is shown.
                if (result.Status == 0)
                {
                    // Updates the bound item in place without reloading the list.
                    itemModel.Status = status;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

    }
}
