/*
 * Shows a named list of rows in a list view sized to fit them, with one of two header rows made
 * visible by a flag, and leaves the page through navigation when the back button is clicked.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomDataPage : ContentPage
    {
        public BottomDataPage(List<DoubleListChangeOneListModel> bottomList, string Name ,bool isShwoTitle)
        {
            this.InitializeComponent();
            lblTitle.Text = Name;
            lvwData.ItemsSource = null;
            if (isShwoTitle)
            {
                DataTitle.IsVisible = true;
            }
            else
            {
                DataTitleTwo.IsVisible = true;
            }
            lvwData.ItemsSource = bottomList;

            // Reserves 36 units per row, so five rows give a height of 180 and an empty list gives
            // zero.
            lvwData.HeightRequest = bottomList.Count * 36;
        }

        bool m_disposed = false;
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag, checked and set under the lock, limits repeated back taps to a single
                // pop.
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
