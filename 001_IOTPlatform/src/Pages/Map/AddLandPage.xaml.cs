/*
 * Collects an ordered list of located points that outline a piece of land, then hands them on to
 * AddLandsInfoPage as one coordinate array. Points arrive as "location_return" messages, are
 * marshalled to the main thread, rounded to five decimals, given an address by reverse geocoding
 * when they have none, numbered and shown in lvwData. StopLocation is the shared teardown for
 * every exit path (toolbar back, hardware back, or reappearing once the parent's IsDataReUpdate is
 * set). Before leaving, the page unsubscribes, stops location if it was started, and flags the
 * parent to reload; m_disposed makes this happen once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Views;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Map
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Set once teardown has run; it blocks a second pop and drops location messages that
        /// arrive later.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Set when location is requested, so StopLocation only stops the platform service if this
        /// page asked for it.
        /// </summary>
        private bool m_bloc = false;
        private IDataUpdatable m_parentReload = null;
        private List<Maplist> m_list = new List<Maplist>();
        public AddLandPage(IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_parentReload = dataUpdatable;

            // Subscribing in the constructor means points are accepted from the moment the page
            // exists.
            AddNotify();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If the flag is already set when this page shows again, this page closes itself as
            // well, so the user lands back on the parent.
            if (m_parentReload.IsDataReUpdate)
            {
                if (!m_disposed)
                {
                    this.StopLocation();

                    m_parentReload.IsDataReUpdate = true;

                    Navigation.PopAsync();

                    m_disposed = true;
                }

                m_list.Clear();
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Locks on the page, like OnBackButtonPressed, so both exit paths run their teardown
            // one at a time.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.StopLocation();

                    m_parentReload.IsDataReUpdate = true;

                    Navigation.PopAsync();

                    m_disposed = true;
                }

                m_list.Clear();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                m_parentReload.IsDataReUpdate = true;
                m_list.Clear();

                // The first hardware back press tears down and lets the base class navigate; any
                // later press returns true and is consumed.
                if(!m_disposed)
                {
                    this.StopLocation();
                    m_disposed = true;
                }
                else
                    return true;
            }

            return base.OnBackButtonPressed();
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<AddLandPage, Maplist>(this, "location_return", (sender, model) =>
            {
                // The list view must be touched on the main thread; m_disposed is checked again
                // there, so points queued before teardown are dropped.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if(!m_disposed)
                       await this.RefreshMapList(model);
                });
            });
        }

        private void StopLocation()
        {
            MessagingCenter.Unsubscribe<AddLandPage, Maplist>(this, "location_return");

            if(m_bloc)
                DependencyService.Get<ILocation>().StopLocation();
        }

        private void See_Tapped(object sender, EventArgs e)
        {
            // An area needs at least three points; an empty list and a list that is too short get
            // separate alerts.
            if(m_list.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加区域");
                return;
            }
            if (m_list.Count< 3)
            {
                DependencyService.Get<IMessage>().ShortAlert("坐标点不能少于3个");
                return;
            }
            string[] paths = new string[m_list.Count];
            for(int i=0;i<m_list.Count;i++)
            {
               // Each point is written longitude first, e.g. Lng 120.12345, Lat 30.5 gives
               // "[120.12345,30.5]"; three points give "[[..],[..],[..]]".
               paths[i] = "[" + m_list[i].Lng.ToString() + "," + m_list[i].Lat.ToString() + "]";
            }
            string strAreaData = "[" + string.Join(",", paths) + "]";
            AddLandsInfoPage page=new AddLandsInfoPage(strAreaData, m_parentReload);
            Navigation.PushAsync(page);
        }

        private void Clear_Tapped(object sender, EventArgs e)
        {
            m_list.Clear();
            lvwData.ItemsSource = null;
        }

        private void BtnLocStart_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<ILocation>().RequestPerssion(this);
            // Set right after the request, whatever its outcome.
            m_bloc = true;
        }

        private async Task RefreshMapList(Maplist mapItem)
        {
            // One-based number for the new point.
            int count = m_list.Count+1;

            // A null point or a latitude of exactly 0.0 is treated as a failed fix: an alert is
            // shown and the list is left unchanged.
            if(mapItem != null && mapItem.Lat != 0.0)
            {
                // Rounds through N5 text, e.g. 30.1234567 becomes "30.12346" and then 30.12346.
                mapItem.Lat = System.Convert.ToDouble(string.Format("{0:N5}", mapItem.Lat));
                mapItem.Lng = System.Convert.ToDouble(string.Format("{0:N5}", mapItem.Lng));

                if(string.IsNullOrEmpty(mapItem.Address))
                    mapItem.Address = await this.RequestGaodeAddress(mapItem.Lat, mapItem.Lng);

                mapItem.Count = count;
                m_list.Add(mapItem);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定位失败，请稍后添加!");
                return;
            }

            // List<T> raises no change events, so the source is cleared and reassigned to make the
            // list view re-read the same instance.
            lvwData.ItemsSource = null;
            lvwData.ItemsSource = m_list;
        }

        private void Remove_Tapped(object sender, EventArgs e)
        {
            // Assumes the button sits two levels below its ViewCell in the item template.
            ViewCell viewCell = (ViewCell)(sender as ImageButton).Parent.Parent;
            //BindingContext 该索引在数据源中代表的数据对象
            //按行移除
            if (viewCell != null)
            {
                Maplist model1 = viewCell.BindingContext as Maplist;
                m_list.Remove(model1);
                lvwData.ItemsSource = null;
                lvwData.ItemsSource = m_list;

                // Sizes the list at 50 per remaining row.
                lvwData.HeightRequest = m_list.Count * 50;
            }
        }

        /// <summary>
        /// Returns fallback text when the status is not "1" or the address is empty, and an empty
        /// string after a network exception.
        /// </summary>
        private async Task<string> RequestGaodeAddress(double lat, double lng)
        {
            string address = "";
            try
            {
                GaodeMapLocationResult<RegeocodeModel> response = await ApiClient.GetInstance().GetGaodeMapLocationAsync(lat, lng);
                if (response.Status== "1")
                {
                    address = response.Regeocode.Formatted_address;
                    if (string.IsNullOrEmpty(address))
                        address = "未解析到详细地址";
                }
                else
                {
                    address = "未定位到详细地址";
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            return address;
        }
    }
}
