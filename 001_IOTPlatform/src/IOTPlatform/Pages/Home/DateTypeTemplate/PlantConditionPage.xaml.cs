/*
 * Shows one device's monitored points, its latest pest image and a screen-power switch, and sends
 * switch commands to it. On first appearance it subscribes to pushed "Digital" point updates, then
 * loads the points, the image and the protocol in that order. Pushed updates change the matching
 * model in m_dictionary and cancel any pending switch wait in m_tokenSources. While a switch
 * command is pending, m_switchesNumber is false, which blocks further switching and both back
 * paths. Leaving the page unsubscribes and sets m_disposed; the push handler checks that flag
 * under the same lock(this) and ignores late messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Iiot.Api;

using IOTPlatform.Model;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.ViewModels;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    // ReSharper disable once InconsistentNaming
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        #region 静态成员及构造函数
        #endregion

        #region 属性成员及索引
        #endregion

        #region 成员变量
        /// <summary>
        /// Set once the page unsubscribes on leaving. The push handler checks it under lock(this)
        /// so no model is updated after leaving, and a second back press is swallowed.
        /// </summary>
        bool m_disposed;

		/// <summary>
		/// True when no switch command is pending. It goes false after a successful set and returns
		/// to true when the push arrives or 25 seconds pass.
		/// </summary>
		private bool m_switchesNumber = true;
        /// <summary>
        /// 设备ID
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// 设备的IMEI，主要用于重新刷新数据
        /// </summary>
        private string m_devImei;

		/// <summary>
		/// 设备名称
		/// </summary>
		private string m_devName;
		/// <summary>
		/// 查询出的点位数据
		/// </summary>
		private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary 
            = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// 查询出的控制数据
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_pointTionary 
            = new ConcurrentDictionary<int, PointDataModel>();

        /// <summary>
        /// Holds one source per point id whose switch command is awaiting confirmation. The push
        /// handler cancels it to end that point's 25-second wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources 
            = new ConcurrentDictionary<int, CancellationTokenSource>();
        private PointDataModel m_selectModel;

        /// <summary>
        /// Stays 0 until the first OnAppearing has finished every load, then becomes 1, so
        /// returning from a pushed page does not reload.
        /// </summary>
        private int m_dataLoad;
		/// <summary>
		/// Shown in both the kind and total labels when the image record has no result.
		/// </summary>
		public string Com_None = "功能未开启";
        /// <summary>
        /// 主板协议
        /// </summary>
        private string m_protocal;
		#endregion

		#region 构造函数

		/// <summary>
		/// comCode is kept as the IMEI for the image lookup and the "more" page. id drives the
		/// points, protocol, alarm and basic-info requests.
		/// </summary>
		public PlantConditionPage(string name, string comCode, int id)
		{
			InitializeComponent();

            m_deviceId = id;
            m_devImei = comCode;
            m_devName = name;
			lblTitle.Text = name;
		}
		#endregion
		#region 析构函数
		#endregion

		#region 可重写方法
		#endregion

		#region 事件处理程序
		protected override async void OnAppearing()
		{
			base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Subscribing before the points load means pushes arrive early, but the handler
                // ignores ids not yet in m_dictionary.
                this.AddNotify();

                // 查询监控点位
                await this.PointInitAsync();
                //获取最新的图片
                await this.RequestImages();
                //请求协议
                await this.RequestProtocal();
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
		}

		#endregion

        #region 公开接口

        #endregion

        #region 私有辅助方法
        /// <summary>
        /// 注册消息
        /// </summary>
        private void AddNotify()
		{
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, 
                "Digital", (sender, model) =>
               {
                   // Marshals to the main thread because the update changes bound models and
                   // cancels a wait that Switch_Tapped resumes from.
                   Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                   {
                       lock (this)
                       {
                           if (m_disposed)
                               return;

                           try
                           {
                               // Example: a push with PointId 7 sets point 7's Value and
                               // UpdateTime and clears its busy flag. It also cancels point 7's
                               // token, so its Task.Delay ends at once and switching is
                               // re-enabled. Ids with no loaded point are ignored.
                               if (this.m_dictionary.TryGetValue(model.PointId, out var point))
                               {
                                   point.Value = model.Value;
                                   point.UpdateTime = model.Time;
                                   // 控制设备取消进度显示
                                   point.Switching1 = false;
                                   if (this.m_tokenSources.TryGetValue(model.PointId, 
                                       out var source))
                                   {
                                       source.Cancel();
                                   }
                               }
                           }
                           catch (Exception)
                           {
                               DependencyService.Get<zaldeVia.Services.IMessage>().
                                   ShortAlert("您的网络信号弱或网络异常");
                           }
                       }
                   });
               });
		}
        /// <summary>
        /// 请求产品协议
        /// </summary>
        /// <returns></returns>
        private async Task RequestProtocal()
        {
            var res = await ApiClient.GetInstance().GetDeviceAsync(m_deviceId);
            // m_protocal is stored only on status 0; otherwise it keeps its previous value, null
            // on first load.
            if (res != null && res.Status == 0)
            {
                this.m_protocal = res.Result.Protocol;
            }
        }
        /// <summary>
        ///  请求虫害抓拍图像
        /// </summary>
        /// <returns></returns>
        private async Task RequestImages()
        {
            try
            {
                PestImage imageModel = await ApiClient.GetInstance().GetLastPestImgRecordByIdAsync(this.m_devImei);
                // A record without an Imei leaves the image grid and labels untouched.
                if (imageModel.Imei != null)
                {
                    //以绑定的方式发布
                    pestimg_grid.BindingContext = imageModel;
                    // With no result, both labels show Com_None instead of counts.
                    if (imageModel.Result == null)
                    {
                        lbl_kind.Text = Com_None;
                        lbl_total.Text = Com_None;
                    }
                    else {
                        lbl_kind.Text = imageModel.Result.kind.ToString();
                        lbl_total.Text = imageModel.Result.total.ToString();
                    }              
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().
                 ShortAlert("您的网络信号弱或网络异常");
            }
        }

		/// <summary>
		/// 获取点位数据配置
		/// </summary>
		private async Task PointInitAsync()
		{
			// A device id of 0 skips loading, and the list stays empty.
			if (this.m_deviceId != 0)
			{
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(this.m_deviceId);
                if (result.Status == 0)
                {
					var points = result.Result;
					if(points != null)
					{
                        // Both maps are cleared first so a reload replaces the earlier models
                        // rather than mixing with them.
                        this.m_dictionary.Clear();
						this.m_pointTionary.Clear();
                        PointDataModel model = null;
                        PointDataModel screenModel = null;
						int orderNumber = 1;
						foreach (var item in points)
						{
							model = new PointDataModel
							{
								Id = item.Id,
								Name = item.Name,
								SignalType = item.SignalType,
								DataType = item.DataType,
								RwMode = item.RwMode,
								Value = item.Value,
								Unit = item.Unit,
                                UpdateTime=item.UpdateTime,
							};
							// OrderNo follows the API's order starting at 1 and later sorts the
							// list, because dictionary order is not defined.
							model.OrderNo = orderNumber++;
							// A point whose name contains the screen-power text goes only to
							// m_dictionary and the switch grid. If several match, the last one
							// wins. Every other point also goes into m_pointTionary for the card
							// list.
							if (model.Name.Contains("屏幕电源"))
							{
								screenModel = model;
							}
							else
							{
								this.m_pointTionary.TryAdd(model.Id, model);
							}
							// Every point, the switch included, is registered here so pushes can
							// find it by id.
							this.m_dictionary.TryAdd(model.Id, model);
						}
						if(screenModel != null)
						{
							// The value is read as an integer, nonzero meaning on; for example,
							// "1" gives 1 and then true.
							screenModel.BooleanValue = Convert.ToBoolean(
								Convert.ToInt32(screenModel.Value));
							grid_switch.BindingContext = screenModel;
						}
                        //表格集赋值数据
                        CvwPoints.ItemsSource = this.m_pointTionary.Values
                            .OrderBy(item => item.OrderNo)
                            .ToList();
					}
				}
			}
		}
		/// <summary>
		/// 返回按键处理程序
		/// </summary>
		private void IbtnBack_Click(object sender, EventArgs e)
		{
            // Refuses to leave while a switch command is pending. Otherwise it unsubscribes, pops
            // the page and marks it disposed, so a repeated tap does nothing.
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (m_disposed == false)
				{
					MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(
						this, "Digital");

                    Navigation.PopAsync();
                    this.m_disposed = true;
				}
            }
		}
		/// <summary>
		/// 点击查看更多报警代码
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Alarms_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new Device.AlarmPage(this.m_deviceId, this.m_devName));
		}
		/// <summary>
		/// 卡片点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void text_Click(object sender, EventArgs e)
		{
			// Opens the history of the tapped point card, using the card's bound model.
			Grid grid = sender as Grid;
			if(grid != null)
			{
				PointDataModel model = grid.BindingContext as PointDataModel;
				if(model != null)
				{
					Navigation.PushAsync(
						new Device.HistoricalDataPage(model.Id, model.Name, model.Unit));
				}
			}
		}

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Device.BasicInfoPage(m_deviceId));
        }

		private void OpenTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			Grid grid = sender as Grid;
			if(grid != null)
			{
				// Expects a KillLampPointViewModel binding and opens the history of its zero-point
				// model.
				KillLampPointViewModel model = grid.BindingContext as KillLampPointViewModel;
				if(model != null)
				{
					var zero = model.ModelResult.Result.ZeroModel;
					Navigation.PushAsync(
						new Device.HistoricalDataPage(zero.Id, zero.Name, zero.Unit));
				}
			}
		}

		/// <summary>
		/// 重写系统返回键
		/// </summary>
		/// <returns></returns>
		protected override bool OnBackButtonPressed()
		{
            // Returning true consumes the hardware back press. That happens while a switch is
            // pending or after the page already left. The first allowed press unsubscribes and
            // lets the base class navigate back.
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>()
                        .ShortAlert("任务正在执行");
                    //任务执行中禁止返回
                    return true;
                }
                if (m_disposed == false)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(
                        this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        private void First_Switch_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                PointDataModel model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(
                        new Device.HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored entirely while any switch command is pending.
            if (m_switchesNumber)
            {
                if (sender is StackLayout layout)
                {
                    var model = layout.BindingContext as PointDataModel;
                    if (model != null)
                    {
                        // The offline flag comes from the shared cache, and an offline device only
                        // gets an alert.
                        if (!CommonCache.GetInstance()
                            .Offline)
                        {
                            // This point's busy flag guards it even before m_switchesNumber is
                            // cleared.
                            if (model.Switching1)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>()
                                    .ShortAlert("设备正在操作");
                                return;
                            }

                            // Sends the inverse of the current state: on sends "0" and off sends
                            // "1". BooleanValue itself is not changed here; the confirming push
                            // updates Value.
                            var result = await ApiClient.GetInstance()
                                .SetPointValueAsync(model.Id, model.BooleanValue ? "0" : "1");
                            if (result.Status == 0)
                            {
                                model.Switching1 = true;
                                this.m_switchesNumber = false;

                                CancellationTokenSource source;
                                // 控制设备25秒内超时
                                source = new CancellationTokenSource();
                                // Registering the source lets the push handler find and cancel it
                                // by point id.
                                this.m_tokenSources.TryAdd(model.Id, source);
                                try
                                {
                                    // Ends after 25 seconds or earlier when a push cancels it. The
                                    // cancellation exception is swallowed so both paths continue
                                    // to the cleanup.
                                    await Task.Delay(25000, source.Token);
                                }
                                catch
                                {
                                }

                                // Removed before re-enabling so a later push for this id finds no
                                // stale source.
                                this.m_tokenSources.TryRemove(model.Id, out source);

                                // Resets on the main thread because the flags drive bound UI and
                                // are read by the tap and back handlers.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    model.Switching1 = false;
                                    m_switchesNumber = true;
                                });
                            }
                            else
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>()
                                    .ShortAlert("网络异常");
                            }

                        }
                        else
                        {
                            //提醒设备离线，禁止操作
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
        }

        private void More_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Passes the protocol, which is null if RequestProtocal has not yet succeeded.
            Navigation.PushAsync(new PlantConditionMorePage(m_devImei,m_devName,m_protocal));
        }
    }
}
#endregion
