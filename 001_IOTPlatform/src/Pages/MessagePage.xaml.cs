/*
 * Shows the current real-time alarms as a list. The page fetches them through the API client when
 * it first appears, and again whenever IsDataReUpdate has been set. Each fetch maps the alarms
 * into list items and binds a fresh MsgViewModel. Tapping a row opens AlarmAckPage, the save
 * button opens AlarmsSummaryPage, and the back button pops the page once.
 */
using Iiot.Api;
using IOTPlatform.Model;
using IOTPlatform.Pages.Message;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Api = IOTPlatform.Api;

namespace IOTPlatform.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage, IDataUpdatable {
        /// <summary>
        /// Set after the first back press so that later presses do not pop the navigation stack
        /// again.
        /// </summary>
        private bool m_disposed;

        private bool m_firstLoad;

        /// <summary>
        /// Setting this to true makes the next OnAppearing fetch again; the fetch then resets it to
        /// false.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        public MessagePage() {
            InitializeComponent();

            m_firstLoad = true;
        }

        protected override async void OnAppearing() {
            base.OnAppearing();

            // Both flags are cleared even when the request fails, because RequestData catches its
            // own exceptions.
            if (m_firstLoad || IsDataReUpdate) {
                await RequestData();
                IsDataReUpdate = false;
                m_firstLoad = false;
            }
        }

        private async Task RequestData() {
            try {
                List<MsgListItemModel> datas = new List<MsgListItemModel>();

                ArrayResult<Api.Models.RealAlarm> result = await ApiClient.GetInstance().GetRealTimeAlarmAsync();
                // A status of 0 is treated as success; any other status shows the server's message
                // instead.
                if (result.Status == 0) {
                    // When Result is null, the existing BindingContext stays as it is.
                    if (result.Result != null) {
                        foreach (var item in result.Result) {
                            // Convert.ToDateTime throws on an unparsable AlarmTime, so one bad
                            // alarm ends up in the catch block below.
                            MsgListItemModel m = new MsgListItemModel() {
                                Id = item.Id,
                                Name = item.Name,
                                AlarmTime = Convert.ToDateTime(item.AlarmTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                Category = item.Category,
                                Type = item.Type,
                                Level = item.Level,
                                Source = item.Source,
                                Content = item.Content
                            };
                            datas.Add(m);
                        }

                        BindingContext = new MsgViewModel(datas);
                    }
                }
                else {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception) {
                // Every exception, including date parse failures, shows this same network alert.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            MsgListItemModel m = e.Item as MsgListItemModel;
            if (m != null) {
                // The alarm id and this page instance are both handed to the acknowledge page.
                Navigation.PushAsync(new AlarmAckPage(m.Id, this));
            }

            // Clearing the selection lets the same row be tapped again.
            msg_listview.SelectedItem = null;
        }

        private void BtnSave_Click(object sender, EventArgs e) {
            Navigation.PushAsync(new AlarmsSummaryPage());
        }

        private void IbtnBack_Click(object sender, EventArgs e) {
            lock (this) {
                if (!m_disposed) {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
