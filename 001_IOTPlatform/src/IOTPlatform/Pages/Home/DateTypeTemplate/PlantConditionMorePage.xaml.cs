/*
 * Shows a device's pest image records for a chosen date range, with a back button and a detail
 * page for each record. The constructor stores the device IMEI, name and protocol. Each time the
 * page appears, the start and end pickers are reset to today and tomorrow and the records are
 * loaded. Protocol "CQCB" loads through GetPestImgRecordByIdAsync into collo_view, and any other
 * protocol loads through GetPestImagesByIdAsync into collo_view1. Changing either date reloads
 * after validation. Selecting or tapping a PestImage row opens PlantControlDetailPage for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionMorePage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped this page, so a repeated tap cannot pop a second
        /// page; it is never reset.
        /// </summary>
        private bool m_disposed = false;
        string m_devImei;
        string m_devName;
        string m_protocal;
        /// <summary>
        /// Only the day part is sent to the API, so a picker time of 15:30 is dropped.
        /// </summary>
        string m_dateFormat = "yyyy-MM-dd";
        public PlantConditionMorePage(string imei,string name,string protocal)
        {
            InitializeComponent();
            m_devImei = imei;
            m_devName = name;
            lblTitle.Text = m_devName;
            // Equals is called on this later, so a null protocol would throw in IntializeAsync.
            m_protocal = protocal;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning from the detail page resets the range and
            // reloads.
            await IntializeAsync();
        }

        private async Task IntializeAsync()
        {
            // Detaching the handlers first keeps the programmatic date assignments below from
            // firing DatePicker_Selected and sending extra requests; they are reattached once both
            // dates are set.
            dpStartDate.DateSelected -= DatePicker_Selected;
            dpEndDate.DateSelected -= DatePicker_Selected;
            dpStartDate.Date = DateTime.Now;
            dpEndDate.Date = DateTime.Now.AddDays(1);
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate.DateSelected += DatePicker_Selected;
            // Holds the chosen path so the matching list can be shown once loading ends.
            bool bCQCB = true;
            if (m_protocal.Equals("CQCB"))
            {
                await RequestImages(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
            }
            else
            {
                bCQCB = false;
                await RequestImages1(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
            }
            // Exactly one of the two lists is visible at a time.
            collo_view.IsVisible = bCQCB;
            collo_view1.IsVisible = !bCQCB;
        }

        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            // A start later than the end shows an alert and sends no request.
            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }

            if (m_protocal.Equals("CQCB"))
            {
                await RequestImages(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
            }
            else
            {
                // The 30-day limit only applies to the non-CQCB path: a 30-day span passes, but 31
                // days is rejected.
                if ((dpEndDate.Date - dpStartDate.Date).TotalDays > 30)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始、结束时间相差不能大于30天");
                    return;
                }
                await RequestImages1(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
            }
        }

        /// <summary>
        /// 关闭当前页面
        /// </summary>
        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            // The lock and flag together let only the first back click call PopAsync.
            lock(this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async Task RequestImages(string start, string end)
        {
            try
            {
                // A non-empty result is bound to collo_view and clears collo_view1; an empty
                // result clears collo_view and shows an alert.
                List<PestImage> reponse = await Iiot.Api.ApiClient.GetInstance().GetPestImgRecordByIdAsync(m_devImei, start, end);
                if (reponse.Count > 0)
                {
                    collo_view1.ItemsSource = null;
                    collo_view.ItemsSource = reponse;
                }
                else
                {
                    collo_view.ItemsSource = null;
                    DependencyService.Get<IMessage>().ShortAlert("当前记录个数为0");
                }
            }
            catch (Exception)
            {
                // Any failure, not only a network error, ends up here and shows this alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestImages1(string start, string end)
        {
            try
            {
                CQResult123<PestImage1> response = await Iiot.Api.ApiClient.GetInstance().GetPestImagesByIdAsync(m_devImei, start, end);
                // Only code 200 is treated as success; other codes clear the list and show the
                // zero-records alert.
                if (response.code == 200)
                {
                    List<PestImage1> picUrls = new List<PestImage1>();
                    if (response.data != null && response.data.Length > 0)
                    {
                        foreach (var pestImage in response.data)
                        {
                            // Fills the display field Time on each returned item from photoTime
                            // before the item is listed.
                            pestImage.Time = MD5.GetDateTime(pestImage.photoTime).ToString("yyyy-MM-dd HH:mm:ss");
                            picUrls.Add(pestImage);
                        }
                    }
                    // Clears the source before binding the new list, which may be empty when data
                    // was null or empty.
                    collo_view1.ItemsSource = null;
                    collo_view1.ItemsSource = picUrls;
                }
                else
                {
                    collo_view1.ItemsSource = null;
                    DependencyService.Get<IMessage>().ShortAlert("当前记录个数为0");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void collo_view_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selected item that is not a PestImage opens nothing.
            PestImage item = e.CurrentSelection.FirstOrDefault() as PestImage;
            if (item != null)
            {
                Navigation.PushAsync(new PlantControlDetailPage(m_devName, item));
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                // Each row Grid has its record as its binding context, so the tapped record is
                // read from there.
                PestImage item = grid.BindingContext as PestImage;
                if (item != null)
                {
                    Navigation.PushAsync(new PlantControlDetailPage(m_devName, item));
                }
            }
        }
    }
}
