/*
 * Shows a device page of points fetched from the API and lets the user send on/off commands to
 * three paired fan controls and two other switch points. OnAppearing runs the load once: it
 * subscribes to the "Analog" and "Digital" pushes from LoginPage and then calls PointInitAsync.
 * PointInitAsync sorts the points into a WenshiDapeng2Model, which becomes the BindingContext, and
 * indexes them by Id in m_dictionary. Push handlers update those same point objects on the main
 * thread. RequestOpenClose writes a value and then blocks back navigation until the matching
 * Digital push arrives or 25 seconds pass.
 */
using Iiot.Api;
using Iiot.Api.Models;
using zaldeVia.Services;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
	using Device = Xamarin.Forms.Device;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SXWenShiDaPeng2Page : ContentPage
	{
		/// <summary>
		/// Device id passed to the points, alarm and info requests. Stays 0 until the constructor
		/// sets it.
		/// </summary>
		int m_deviceId = 0;
		string m_deviceName = "";
		/// <summary>
		/// Set once the push subscriptions are removed. Push handlers that run after that point
		/// return without doing anything.
		/// </summary>
		bool m_disposed = false;

		/// <summary>
		/// Holds one pending-wait token per point Id while RequestOpenClose waits for confirmation.
		/// A Digital push for that Id cancels the token.
		/// </summary>
		private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources =
			new ConcurrentDictionary<int, CancellationTokenSource>();
		/// <summary>
		/// All loaded points keyed by point Id, so push messages can find and change the bound
		/// objects in place.
		/// </summary>
		private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary =
			new ConcurrentDictionary<int, PointDataModel>();


		/// <summary>
		/// The url goes straight to the embedded web view. name is used both as the title and for
		/// the alarm page.
		/// </summary>
		public SXWenShiDaPeng2Page(string name, int id, string url)
		{
			InitializeComponent();
			lblTitle.Text = name;
			m_deviceName = name;
			m_deviceId = id;
			cus_wkview.WebURL = url;
		}

		/// <summary>
		/// Count of commands still waiting for confirmation. While it is above zero, both back
		/// paths refuse to leave.
		/// </summary>
		private int m_switchCount = 0;
		/// <summary>
		/// 0 until the first load finishes, then 1. This stops a second load when the page
		/// reappears and ignores toggles made before the model exists.
		/// </summary>
		private int m_dataLoad = 0;

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Pages pushed from here (alarms, history, info) bring this page back through
			// OnAppearing. The flag keeps those returns from subscribing twice or reloading.
			if (Thread.VolatileRead(ref m_dataLoad) == 0)
			{
				AddNotify();
				// 刷新测点数据
				await PointInitAsync(m_deviceId);
				// Set only after the await finishes, so toggles stay ignored during the whole
				// load, even when the load fails.
				Thread.VolatileWrite(ref m_dataLoad, 1);
			}
		}

		/// <summary>
		/// Maps each fan control point Id to its group number 1, 2 or 3. UpdateFengjiImage uses it
		/// to decide which group image to redraw.
		/// </summary>
		private readonly ConcurrentDictionary<int, int> m_mianbeiStateImg =
			new ConcurrentDictionary<int, int>();
		/// <summary>
		/// 添加信号量，用于接收信号推送
		/// </summary>
		private void AddNotify()
		{
			// Analog pushes only copy the value and time onto a known point and reload the web
			// view. Ids that are not in m_dictionary are ignored.
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog",
				(sender, model) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						lock (this)
						{
							if (m_disposed)
							{
								return;
							}
							try
							{
								if (m_dictionary.TryGetValue(model.PointId, out var point))
								{
									point.Value = model.Value;
									point.UpdateTime = model.Time;
									cus_wkview.Reload();
								}
							}
							catch (Exception)
							{
								DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					});
				});
			// A Digital push ends any pending switch wait for that point. It clears Switching1,
			// refreshes the display and cancels the token so RequestOpenClose stops waiting early.
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital",
				(sender, model) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						lock (this)
						{
							if (m_disposed)
							{
								return;
							}
							try
							{
								if (m_dictionary.TryGetValue(model.PointId, out var point))
								{
									point.Value = model.Value;
									point.UpdateTime = model.Time;
									point.Switching1 = false;

									// 要么远控，要么风机
									if (point.RwMode == 0)
									{
										UpdateDigitalData(point);
									}
									else
									{
										UpdateFengjiImage(point);
									}
									if (m_tokenSources.TryGetValue(model.PointId,
										out var tok))
									{
										tok.Cancel();
									}
								}
							}
							catch (Exception)
							{
								DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					});
				});
		}

		/// <summary>
		/// Remote commands are allowed only when the first three status entries pass. Entry 0 named
		/// "远程" must be on, entry 1 named "故障" must be 0 or less, and entry 2 named "急停" must be
		/// on. An entry whose name lacks its keyword is skipped. An empty list or a missing model
		/// returns false.
		/// </summary>
		private bool CheckCurrentState()
		{
			bool ret = false;
			if (BindingContext is WenshiDapeng2Model model)
			{
				var list = model.NormalModel;
				if (list.Count > 0)
				{
					// The checks depend on position, which works because PointInitAsync puts these
					// three kinds at the head of NormalModel in exactly this order.
					var plc = list[0];
					if (plc != null && plc.Name.Contains("远程"))
					{
						if (!plc.BooleanValue)
						{
							return ret;
						}
					}
					if (list.Count > 1)
					{
						var gz = list[1];
						if (gz != null && gz.Name.Contains("故障"))
						{
							int val = Convert.ToInt32(gz.Value);
							if (val > 0)
							{
								return ret;
							}
						}
					}
					if (list.Count > 2)
					{
						var jt = list[2];
						if (jt != null && jt.Name.Contains("急停"))
						{
							if (!jt.BooleanValue)
							{
								return ret;
							}
						}
					}
					ret = true;
				}
			}
			return ret;
		}
		/// <summary>
		/// Mirrors OnBackButtonPressed: leaving is refused while a command is pending, and the
		/// subscriptions are removed only once.
		/// </summary>
		void IbtnBack_Click(object sender, EventArgs e)
		{
			lock (this)
			{
				if (m_switchCount > 0)
				{
					DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
					return;
				}
				if (!m_disposed)
				{
					MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
					MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
					Navigation.PopAsync();
					m_disposed = true;
				}
			}
		}


		/// <summary>
		/// 修改当前文本框的值
		/// </summary>
		void UpdateDigitalData(PointDataModel point)
		{
			// Only read-only stored points (RwMode 0, Store 1) change, and only when the name
			// contains one of the three keywords. Each branch sets the image, colour and lamp text
			// together.
			if (point != null && point.RwMode == 0 && point.Store == 1)
			{
				if (point.Name.Contains("远程"))
				{
					if (point.BooleanValue)
					{
						point.Image = "bz_auto_open.png";
						point.ValueColor = ComConstants.Text_color_lvse;
						point.BooleanLamp = "远程";
					}
					else
					{
						point.Image = "bz_auto_gray.png";
						point.ValueColor = ComConstants.Text_color_huise;
						point.BooleanLamp = "本地";
					}
				}
				else if (point.Name.Contains("故障"))
				{
					if (Convert.ToInt32(point.Value) > 0)
					{
						point.Image = "bz_stop_handle.png";
						point.ValueColor = ComConstants.Text_color_hongse;
						point.BooleanLamp = "故障";
					}
					else
					{
						point.Image = "bz_auto_open.png";
						point.ValueColor = ComConstants.Text_color_lvse;
						point.BooleanLamp = "正常";
					}
				}
				else if (point.Name.Contains("急停"))
				{
					if (point.BooleanValue)
					{
						point.Image = "bz_auto_open.png";
						point.ValueColor = ComConstants.Text_color_lvse;
						point.BooleanLamp = "正常";
					}
					else
					{
						point.Image = "bz_stop_handle.png";
						point.ValueColor = ComConstants.Text_color_hongse;
						point.BooleanLamp = "急停";
					}
				}
			}
		}
		/// <summary>
		/// Turns a unit-less integer status value into a lamp. For example, a value of 1 shows the
		/// open image in green with "开到位". The values -1, anything other than 0 to 2, and values
		/// BitUtils.IsVoildInt rejects leave the point unchanged.
		/// </summary>
		public void UpdateAnologData(PointDataModel point)
		{
			if (point != null &&
				point.RwMode == 0 && point.Store == 1 && point.DataType == 1
				&& string.IsNullOrEmpty(point.Unit) && BitUtils.IsVoildInt(point.Value))
			{
				int val = Convert.ToInt32(point.Value);
				switch (val)
				{
					case -1:
						break;
					case 0:
						point.Image = "bz_auto_gray.png";
						point.ValueColor = ComConstants.Text_color_huise;
						point.BooleanLamp = "停";
						break;
					case 1:
						point.Image = "bz_auto_open.png";
						point.ValueColor = ComConstants.Text_color_lvse;
						point.BooleanLamp = "开到位";
						break;
					case 2:
						point.Image = "bz_stop_handle.png";
						point.ValueColor = ComConstants.Text_color_hongse;
						point.BooleanLamp = "关到位";
						break;
					default:
						break;
				}
			}
		}


		/// <summary>
		/// 修改风机图标
		/// </summary>
		void UpdateFengjiImage(PointDataModel model)
		{
			// An Id that is not in the map reads as 0, so points outside the three fan groups are
			// ignored.
			m_mianbeiStateImg.TryGetValue(model.Id, out int state);
			if (state > 0)
			{
				if (BindingContext is WenshiDapeng2Model model1)
				{
					switch (state)
					{
						case 1:
							{
								var zz_model = model1.OneMianBeiZzControlModel;
								if (zz_model != null)
								{
									// While the point is on, the image shows its direction. For
									// example, a push making the group-2 Fz point true sets
									// TwoMianBeiImg to fengji_fz.png. When the point is off, the
									// stopped image is used whatever the other direction's state
									// is.
									if (model.BooleanValue)
									{
										if (zz_model.Id == model.Id)
										{
											model1.OneMianBeiImg = "fengji_zz.png";
										}
										else
										{
											model1.OneMianBeiImg = "fengji_fz.png";
										}
									}
									else
									{
										model1.OneMianBeiImg = "fengji_s.png";
									}
								}
							}
							break;
						case 2:
							{
								var zz_model = model1.TwoMianBeiZzControlModel;
								if (zz_model != null)
								{
									if (model.BooleanValue)
									{
										if (zz_model.Id == model.Id)
										{
											model1.TwoMianBeiImg = "fengji_zz.png";
										}
										else
										{
											model1.TwoMianBeiImg = "fengji_fz.png";
										}
									}
									else
									{
										model1.TwoMianBeiImg = "fengji_s.png";
									}
								}
							}
							break;
						case 3:
							{
								var zz_model = model1.ThreeMianBeiZzControlModel;
								if (zz_model != null)
								{
									if (model.BooleanValue)
									{
										if (zz_model.Id == model.Id)
										{
											model1.ThreeMianBeiImg = "fengji_zz.png";
										}
										else
										{
											model1.ThreeMianBeiImg = "fengji_fz.png";
										}
									}
									else
									{
										model1.ThreeMianBeiImg = "fengji_s.png";
									}
								}
							}
							break;
					}
				}
			}
		}


		/// <summary>
		/// 安卓手机返回按钮
		/// </summary>
		/// <returns></returns>
		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the hardware back press. This happens while commands are
			// pending and also after the page has already been disposed. Otherwise the
			// subscriptions are removed and the default back behaviour pops the page.
			lock (this)
			{
				if (m_switchCount > 0)
				{
					DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
					return true;
				}
				if (!m_disposed)
				{
					MessagingCenter.Unsubscribe<LoginPage,
						MessagePushModel>(this, "Analog");
					MessagingCenter.Unsubscribe<LoginPage,
						MessagePushModel>(this, "Digital");
					m_disposed = true;
				}
				else
				{
					return true;
				}
			}
			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// 跳转至报警记录页面
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Alarms_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
		}

		/// <summary>
		/// The tapped Grid's BindingContext must be a PointDataModel. That point's Id, Name and
		/// Unit open its history page.
		/// </summary>
		void text_Click(object sender, EventArgs e)
		{
			var content = sender as Grid;
			if (content != null)
			{
				var temp = content.BindingContext as PointDataModel;
				if (temp != null)
				{
					Navigation.PushAsync(new HistoricalDataPage(temp.Id, temp.Name, temp.Unit));
				}
			}
		}

		void IbtnMore_Click(object sender, EventArgs e)
		{
			Navigation.PushAsync(new BasicInfoPage(m_deviceId));
		}

		/// <summary>
		/// Works out which control point the tapped Grid stands for and sends the opposite of its
		/// current value. Nothing is sent when the load has not finished, the status check fails,
		/// or the chosen point is null.
		/// </summary>
		async void Switch_Toggled(object sender, EventArgs e)
		{
			if (Thread.VolatileRead(ref m_dataLoad) == 0)
			{
				return;
			}
			if (!CheckCurrentState())
			{
				DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
				return;
			}

			var content = sender as Grid;
			if (content != null)
			{
				var model = content.BindingContext as WenshiDapeng2Model;
				if (model != null)
				{
					PointDataModel exeModel = null;
					//风机控制
					if (content == sw_zz_1 || content == sw_fz_1)
					{
						var zz = model.OneMianBeiZzControlModel;
						var fz = model.OneMianBeiFzControlModel;
						// Within a fan group the two directions lock each other out. Starting one
						// is refused while the other reports on, so the user must stop it first.
						if (content == sw_zz_1)
						{
							if (fz != null && fz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = zz;
							}
						}
						else
						{
							if (zz != null && zz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = fz;
							}
						}
					}
					else if (content == sw_zz_2 || content == sw_fz_2)
					{
						var zz = model.TwoMianBeiZzControlModel;
						var fz = model.TwoMianBeiFzControlModel;
						if (content == sw_zz_2)
						{
							if (fz != null && fz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = zz;
							}
						}
						else
						{
							if (zz != null && zz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = fz;
							}
						}
					}
					else if (content == sw_zz_3 || content == sw_fz_3)
					{
						var zz = model.ThreeMianBeiZzControlModel;
						var fz = model.ThreeMianBeiFzControlModel;
						if (content == sw_zz_3)
						{
							if (fz != null && fz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = zz;
							}
						}
						else
						{
							if (zz != null && zz.BooleanValue)
							{
								DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
								return;
							}
							else
							{
								exeModel = fz;
							}
						}
					}
					else if (content == grid_buguang)
					{
						exeModel = model.BuguangHandleControl;
					}
					else if (content == grid_xunzheng)
					{
						exeModel = model.XunzhengHandleControl;
					}
					if (exeModel != null)
					{
						// The command inverts the current state: a point that is on is sent false
						// ("0"), and a point that is off is sent true ("1").
						if (exeModel.BooleanValue)
						{
							await RequestOpenClose(exeModel, false);
						}
						else
						{
							await RequestOpenClose(exeModel, true);
						}
					}
				}
			}
		}


		#region 业务代码
		// 作为刷新页面方法

		/// <summary>
		/// 对当前设备ID的测点数据进行重新初始化
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private async Task PointInitAsync(int id)
		{
			// If the call returns a non-zero status, this empty model still becomes the
			// BindingContext. If the call throws, the previous BindingContext is kept.
			WenshiDapeng2Model retModel = new WenshiDapeng2Model();
			try
			{
				// m_mianbeiStateImg is not cleared here, and its TryAdd keeps the first group
				// recorded for an Id.
				m_dictionary.Clear();
				var result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
				if (result.Status == 0)
				{
					IotPoint[] pointArray = result.Result;
					if (pointArray != null)
					{
						var normalList = new List<PointDataModel>();
						int remoteCount = 0, faultCount = 0;
						foreach (var item in pointArray)
						{
							var device = new PointDataModel
							{
								Id = item.Id,
								Name = item.Name,
								SignalType = item.SignalType,
								DataType = item.DataType,
								RwMode = item.RwMode,
								Store = item.Store,
								Value = item.Value,
								Unit = item.Unit,
								UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss")
							};
							// Digits are tested in the order 1, 2, 3 before any other rule. A name
							// containing "1" goes to group 1 even if it also contains "2", and
							// such points never reach the status sorting below.
							if (item.Name.Contains("1"))
							{
								// Store 2 points in a group are its fan controls: a name
								// containing "开" sets the Zz slot, and any other name sets the Fz
								// slot. If both are on, the later one decides the initial image.
								if (item.Store == 2)
								{
									if (item.Name.Contains("开"))
									{
										retModel.OneMianBeiZzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.OneMianBeiImg = "fengji_zz.png";
										}
									}
									else
									{
										retModel.OneMianBeiFzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.OneMianBeiImg = "fengji_fz.png";
										}
									}
								}
								else
								{
									if (item.DataType == 1)
									{
										normalList.Add(device);
									}
								}
							}
							else if (item.Name.Contains("2"))
							{
								if (item.Store == 2)
								{
									if (item.Name.Contains("开"))
									{
										retModel.TwoMianBeiZzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.TwoMianBeiImg = "fengji_zz.png";
										}
									}
									else
									{
										retModel.TwoMianBeiFzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.TwoMianBeiImg = "fengji_fz.png";
										}
									}
								}
								else
								{
									if (item.DataType == 1)
									{
										normalList.Add(device);
									}
								}
							}
							else if (item.Name.Contains("3"))
							{
								if (item.Store == 2)
								{
									if (item.Name.Contains("开"))
									{
										retModel.ThreeMianBeiZzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.ThreeMianBeiImg = "fengji_zz.png";
										}
									}
									else
									{
										retModel.ThreeMianBeiFzControlModel = device;
										if (device.BooleanValue)
										{
											retModel.ThreeMianBeiImg = "fengji_fz.png";
										}
									}
								}
								else
								{
									// Group 3 also lists DataType 2 points, while groups 1 and 2
									// list only DataType 1.
									if (item.DataType == 1 || item.DataType == 2)
									{
										normalList.Add(device);
									}
								}
							}
							// 正常开关内容
							else if (device.RwMode == 1 && device.Store == 2)
							{
								// The first writable Store 2 point without a group digit becomes
								// the Buguang control. Every later one overwrites the Xunzheng
								// slot, so the last one wins.
								if (retModel.BuguangHandleControl == null)
								{
									retModel.BuguangHandleControl = device;
								}
								else
								{
									retModel.XunzhengHandleControl = device;
								}
							}
							else if (device.RwMode == 0 && device.Store == 1)
							{
								// 远程
								if (item.Name.Contains("远程"))
								{
									UpdateDigitalData(device);
									// Inserting by running counts keeps the order remote, fault,
									// e-stop whatever order the API returns. For example, with
									// input fault, remote, e-stop: the fault goes to index 0, the
									// remote goes to index 0 (count 1), and the e-stop goes to
									// index 1+0+1=2, giving [remote, fault, e-stop].
									normalList.Insert(0, device);
									remoteCount++;
								}
								// 故障
								else if (item.Name.Contains("故障"))
								{
									UpdateDigitalData(device);
									normalList.Insert(remoteCount, device);
									faultCount++;
								}
								// 急停
								else if (item.Name.Contains("急停"))
								{
									UpdateDigitalData(device);
									normalList.Insert(remoteCount + faultCount, device);
								}
								else if (device.DataType == 1)
								{
									UpdateAnologData(device);
									normalList.Add(device);
								}
							}
							else
							{
								normalList.Add(device);
							}
							// Every point is indexed, whether or not it appears in the list, so
							// push updates still reach the control and fan points.
							m_dictionary.TryAdd(device.Id, device);
						}
						// Groups with no control reported on fall back to the stopped fan image.
						if (string.IsNullOrEmpty(retModel.OneMianBeiImg))
						{
							retModel.OneMianBeiImg = "fengji_s.png";
						}
						if (string.IsNullOrEmpty(retModel.TwoMianBeiImg))
						{
							retModel.TwoMianBeiImg = "fengji_s.png";
						}
						if (string.IsNullOrEmpty(retModel.ThreeMianBeiImg))
						{
							retModel.ThreeMianBeiImg = "fengji_s.png";
						}
						if (retModel.OneMianBeiZzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.OneMianBeiZzControlModel.Id, 1);
						}
						if (retModel.OneMianBeiFzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.OneMianBeiFzControlModel.Id, 1);
						}
						if (retModel.TwoMianBeiZzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.TwoMianBeiZzControlModel.Id, 2);
						}
						if (retModel.TwoMianBeiFzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.TwoMianBeiFzControlModel.Id, 2);
						}
						if (retModel.ThreeMianBeiZzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.ThreeMianBeiZzControlModel.Id, 3);
						}
						if (retModel.ThreeMianBeiFzControlModel != null)
						{
							m_mianbeiStateImg.TryAdd(retModel.ThreeMianBeiFzControlModel.Id, 3);
						}
						retModel.NormalModel = normalList;
					}
				}
				BindingContext = retModel;
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}


		private async Task RequestOpenClose(PointDataModel point, bool bValue)
		{
			// Users whose Level is above 3 are refused before any request is sent.
			if (ApiClient.GetInstance().Level > 3)
			{
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}
			try
			{
				// Switching1 stays true from a successful write until confirmation or timeout, so
				// a second command on the same point is refused.
				if (point.Switching1)
				{
					DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
					return;
				}
				string data = "0";
				if (bValue)
				{
					data = "1";
				}
				var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, data);
				// Only a successful write starts the wait. A non-zero status shows the server's
				// Msg and leaves no pending state behind.
				if (result.Status == 0)
				{
					point.Switching1 = true;
					Interlocked.Increment(ref m_switchCount);
					var tokSrc = new CancellationTokenSource();
					m_tokenSources.TryAdd(point.Id, tokSrc);
					try
					{
						// Waits 5*5*1000 = 25000 ms. A Digital push for this point cancels the
						// token early, and the empty catch absorbs that cancellation.
						await Task.Delay(5 * 5 * 1000, tokSrc.Token);
					}
					catch
					{

					}
					m_tokenSources.TryRemove(point.Id, out var tt);
					// The flag and counter are reset on the main thread, the same thread the push
					// handlers and back handlers use, which lets navigation resume once the count
					// returns to 0.
					Device.BeginInvokeOnMainThread(() =>
					{
						point.Switching1 = false;
						Interlocked.Decrement(ref m_switchCount);
					});
				}
				else
				{
					DependencyService.Get<IMessage>().ShortAlert(result.Msg);
				}
			}
			catch (Exception)
			{
				DependencyService.Get<IMessage>().ShortAlert("修改失败");
			}
		}

		#endregion
	}

}
