/*
 * Shows a list of forecast models passed in by the caller, rebinding it to the list view each time
 * the page appears, and pops the page once when the back button is tapped.
 */
using IOTPlatform.Api;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneWeatherListPage : ContentPage
    {
        bool m_disposed = false;
        IOTPlatform.Api.Models.FifteenForecast[] m_listData;
        public OneWeatherListPage(IOTPlatform.Api.Models.FifteenForecast[] models)
        {
            InitializeComponent();
            m_listData = new Api.Models.FifteenForecast[models.Length];
            m_listData = models;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the source before assigning a new list makes the list view reload its rows
            // whenever the page reappears.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = m_listData.ToList();
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is never reset, so only the first back tap pops the page and later taps
                // do nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

    }
}
