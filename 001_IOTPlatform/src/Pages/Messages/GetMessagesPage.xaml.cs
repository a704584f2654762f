/*
 * Loads the message history into a list view each time the page appears. The shared list is
 * cleared, filled from the API client's history call with timestamps reformatted, and then bound
 * to the list view after the loading indicator is hidden. The search button hands this same list
 * object to the search page.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Pages.Messages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetMessagesPage : ContentPage
    {
		/// <summary>
		/// 消息列表
		/// </summary>
        List<MessageesListItemModel> m_messageList = new List<MessageesListItemModel>();

        public GetMessagesPage()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing first means a failed or non-zero-status fetch shows an empty list rather
            // than stale items.
            m_messageList.Clear();
            try
            {

                var data = await ApiClient.GetInstance().GetMessageesHistAsync();
                if (data.Status == 0 && data.Result != null)
                {
                    foreach (Messagees item in data.Result)
                    {
                        m_messageList.Add(new MessageesListItemModel()
                        {
                            Name = item.Name,
                            Content = item.Content,
                            Status = item.Status,
                            DeviceId =item.DeviceId,
                            CreatedTime = Convert.ToDateTime(item.CreatedTime).ToString("yyyy-MM-dd HH:mm:ss")});
                    }
                }
            }
            catch
            {
                // Items added before an exception, such as an unparsable CreatedTime, stay in the
                // list.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            indicator.IsRunning = false;
            indicator.IsVisible = false;

            // Nulling first makes rebinding the same list object register as a change.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = m_messageList;
            // Each row gets 50 units, so 6 messages give a height of 300.
            lvwDevices.HeightRequest = m_messageList.Count * 50;
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var itemData = e.SelectedItem as MessageesListItemModel;
        }

		/// <summary>
		/// 搜索按钮点击事件
		/// </summary>
		private void Search_Clicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new MessageSearchPage(m_messageList));
		}
	}
}
