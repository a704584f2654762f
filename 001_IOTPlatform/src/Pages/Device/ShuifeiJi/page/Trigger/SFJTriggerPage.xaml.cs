/*
 * Shows the triggers of one device: each time the page appears, GetTriggers fetches them from the
 * API, turns each into a display model whose condition text is filled from ParamA and ParamB, and
 * binds the list to the list view. The raw triggers are also kept by Id so that tapping a row
 * opens the detail page with the original object. The detail and add pages receive this page as
 * their IDataUpdatable owner. Because OnDisappearing clears the load flag, the list is fetched
 * again whenever the page shows after being hidden.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.@set;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    /// <summary>
    /// 水肥机触发器列表
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJTriggerPage : ContentPage, IDataUpdatable
    {
        private int m_deviceId;

        /// <summary>
        /// Raw triggers keyed by Id, rebuilt on every load; selection maps a display row back to
        /// its trigger here.
        /// </summary>
        private Dictionary<string, SFJTrigger> m_triggerDataDict = new Dictionary<string, SFJTrigger>();

        /// <summary>
        /// The same list instance is cleared, refilled and bound as ItemsSource on every load.
        /// </summary>
        private List<SFJTriggerModel> m_modelDataList = new List<SFJTriggerModel>();

        /// <summary>
        /// 0 means not loaded and 1 means loaded; it is read and written with volatile operations.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Set once the page has popped itself, so that repeated back taps pop only once.
        /// </summary>
        private bool m_disposed = false;

        public SFJTriggerPage(int devId)
        {
            InitializeComponent();
            this.m_deviceId = devId;
        }

        /// <summary>
        /// When true, OnAppearing reloads even if the load flag is already 1.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await GetTriggers();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the flag makes the next OnAppearing reload, for example when returning from
            // the detail or add page.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock together with m_disposed lets only the first tap call PopAsync.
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
        /// 获取触发器
        /// </summary>
        public async Task GetTriggers()
        {
            try
            {
                m_modelDataList.Clear();
                m_triggerDataDict.Clear();

                ArrayResult<SFJTrigger> result = await ApiClient.GetInstance().GetWaterFertilizerTriggersAsync(m_deviceId);
                if (result.Status == 0)
                {
                    SFJTrigger[] arr = result.Result;
                    if (arr.Length != 0)
                    {
                        foreach (var item in arr)
                        {
                            // 转换显示的数据
                            SFJTriggerModel showmodel = new SFJTriggerModel
                            {
                                SFJ_DeviceId=m_deviceId,
                                Id=item.Id,
                                Name=item.Name,
                                DeviceCode=item.DeviceCode,
                                PointName=item.PointName,
                                PointRegister=item.PointRegister,
                                DeviceName=item.DeviceName,
                                Cdtn=item.Cdtn,
                                ParamA=item.ParamA,
                                ParamB=item.ParamB,
                                AlarmLevel=item.AlarmLevel,
                                Status=item.Status
                            };
                            
                            // "F" with no precision uses the culture's default decimal digits, so
                            // 12.5 becomes "12.50" when that default is two.
                            string strparama = string.Format("{0:F}", item.ParamA);
                            string strparamb = string.Format("{0:F}", item.ParamB);
                            
                            // When Cdtn has no entry, StrCdtn stays unset; otherwise every "A" and
                            // "B" in the template is replaced, so a template like "> A" with
                            // ParamA 30 reads "> 30.00".
                            if (ComConstants.SFJ_Alarm_dictValues.TryGetValue(item.Cdtn, out ConditionName cd))
                            {
                                string strname = cd.Name;
                                strname = strname.Replace("A", strparama);
                                strname = strname.Replace("B", strparamb);

                                showmodel.StrCdtn= strname;
                            }

                            m_modelDataList.Add(showmodel);
                            // On a duplicate Id, TryAdd keeps the first trigger, but the display
                            // list still gets both rows.
                            m_triggerDataDict.TryAdd(item.Id, item);
                        }

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Nulling first makes the view rebind, because the same list instance
                            // is assigned again.
                            this.lv_trigger.ItemsSource = null;
                            this.lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                    else
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            this.lv_trigger.ItemsSource = null;
                        });
                    }
                    return;
                }
                else if (result.Status == -2)
                {
                    // Status -2 ends the session: the user is alerted, marked logged out and sent
                    // back to the root page.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;

                    await Navigation.PopToRootAsync();

                    return;
                }
                // Any other status shows the server's message.
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                return;
            }
            catch (Exception)
            {
                // Any exception, including a failed request, gets the same network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SFJTriggerModel selectedata && m_triggerDataDict.TryGetValue(selectedata.Id, out SFJTrigger model))
            {
                this.Navigation.PushAsync(new SFJTriggerInfoPage(m_deviceId,model,this));
            }
            // Clearing the selection lets the same row be tapped again; the resulting null
            // selection fails the type check above.
            this.lv_trigger.SelectedItem = null;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AddSFJTriggerPage(m_deviceId, this));
        }
    }
}
