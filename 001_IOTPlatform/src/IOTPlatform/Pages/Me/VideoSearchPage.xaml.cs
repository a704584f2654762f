/*
 * Searches videos as the user types: each non-empty text change builds a filter on name or
 * comCode, queries the API and shows the matches in a list. Selecting a match stores its id in the
 * shared cache and opens the video page. An API status of -2 clears the login flag and returns to
 * the root page.
 */
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoSearchPage : ContentPage
    {
        /// <summary>
        /// Makes the back button pop the page at most once, even on repeated taps; it is never
        /// reset.
        /// </summary>
        private bool m_disposed = false;

        public VideoSearchPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the selection lets the same item raise ItemSelected again after returning
            // from the video page.
            this.lvwDevices.SelectedItem = null;
            this.entContent.Focus();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text returns early, so clearing the box leaves the previous results on screen.
            if (string.IsNullOrEmpty(this.entContent.Text))
            {
                return;
            }

            List<DeviceListItemModel> list = new List<DeviceListItemModel>();
            // '%25' is the URL-encoded '%' wildcard, and single quotes are doubled, so O'Neil
            // becomes O''Neil inside the quoted LIKE pattern.
            var where = string.Format("(name like '%25{0}%25' or comCode like '%25{0}%25')", this.entContent.Text.Trim().Replace("'", "''"));
            try
            {
                var response = await Iiot.Api.ApiClient.GetInstance().GetVideosAsync(where);
                // A new list replaces ItemsSource only on status 0 with a non-null result.
                if (response.Status == 0 && response.Result != null)
                {
                    foreach (var d in response.Result)
                    {
                        list.Add(new DeviceListItemModel()
                        {
                            Id = d.Id,
                            ComCode = d.ComCode,
                            Name = d.Name,
                            DeviceType = d.DeviceType,
                            DevImage = d.Image,
                            LastDate = string.Empty,
                            IsOnline = !d.OffAlm
                        });
                    }
                    this.lvwDevices.ItemsSource = list;
                }
                else if (response.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await this.Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, not only a network failure, shows this generic message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceListItemModel device)
            {
                CommonCache.GetInstance().VideoId = device.Id;
                this.Navigation.PushAsync(new VideoPage());
            }
        }
    }
}
