/*
 * Shows one device's page. The constructor takes the name and id from the list item, titles the
 * page with the name, binds a view model built from the id, and hides the busy indicator. Taps
 * push either this device's alarm page or the historical data page for a tapped point, and the
 * back handler pops the page once.
 */
using System;
using IOTPlatform.Model;
using IOTPlatform.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    /// <summary>
    /// 大厅公区
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicToiletPage : ContentPage
    {
        /// <summary>
        /// Set after the first back pop, so repeated back taps cannot pop further pages off the
        /// stack.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private readonly string m_deviceName;

        public PublicToiletPage(DeviceListItemModel model)
        {
            InitializeComponent();
            this.m_deviceName = model.Name;
            lblTitle.Text = m_deviceName;
            this.m_deviceId = model.Id;
            this.BindingContext = new PublicToileViewModel(m_deviceId);
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// 报警事件按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                // The tapped grid's binding context supplies the point's id, name and unit. Any
                // other sender or context does nothing.
                var model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }
    }
}
