/*
 * Shows a list of weather models and lets the user leave the page once; the back handler pops the
 * page at most once, and selecting a row only clears the selection again.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api;
using System.IO.IsolatedStorage;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeWeatherListPage : ContentPage
    {
        /// <summary>
        /// Set after the first pop, so later back clicks do nothing.
        /// </summary>
        bool m_disposed = false;

        public ThreeWeatherListPage(XJWeatherModel[] models)
        {
            InitializeComponent();
            this.lvwDevices.ItemsSource = models.ToList();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag check under the lock keeps repeated taps from popping a second page.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
            
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            this.lvwDevices.SelectedItem = null;
        }
    }
}
