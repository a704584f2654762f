/*
 * Page built from compiled XAML that stores an id from its constructor and pops itself off the
 * navigation stack from a click handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundDeviceGroupPage : ContentPage
    {
        private readonly int m_id;
        /// <summary>
        /// Set once the page has popped, so repeat clicks are ignored.
        /// </summary>
        private bool m_disposed;
        public RoundDeviceGroupPage(int id)
        {
            InitializeComponent();
            m_id = id;
        }
        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            lock (this)
            {
                // A fast double click pops only once, rather than also removing the page beneath.
                if (!m_disposed)
                {
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void AddTiming_Tapped(object sender, System.EventArgs e)
        {
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
