/*
 * Shows a device's formulas in a list view whose view model is rebuilt only while the
 * IsDataReUpdate flag is set. Tapping a row opens a detail page, and the add button opens an add
 * page. Both pages receive this page as their IDataUpdatable. A per-row image button passes its
 * row's Formula to the view model's AddDataModelView.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IOTPlatform.Api.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.ViewModel;
using IOTPlatform.Pages.Setting;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeiFangSettingPage : ContentPage, IDataUpdatable
    {
        private int m_deviceId = 0;

        public bool IsDataReUpdate { get; set; }

        public PeiFangSettingPage(int devId)
        {
            InitializeComponent();

            m_deviceId = devId;
            // Starts true so the first OnAppearing builds the view model.
            this.IsDataReUpdate = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.IsDataReUpdate)
            {
                this.lvw_peifang.BindingContext = new PeiFangViewModel(m_deviceId);
                // Cleared so later appearances, such as returning from a pushed page, keep the
                // current list until something sets IsDataReUpdate again.
                this.IsDataReUpdate = false;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            //返回上一层
            this.Navigation.PopAsync();
        }

        private void CopyDev_Clicked(object sender, EventArgs e)
        {
            PeiFangViewModel viewmodel = this.lvw_peifang.BindingContext as PeiFangViewModel;
            if (viewmodel != null)
            {
                ImageButton ibtn = sender as ImageButton;
                if (ibtn != null)
                {
                    Formula formula = ibtn.BindingContext as Formula;
                    if (formula != null)
                    {
                        viewmodel.AddDataModelView(formula);
                    }
                }
            }
        }

        private void lvw_device_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Formula formula = e.Item as Formula;
            if (formula != null)
            {
                this.Navigation.PushAsync(new PeiFangDetailPage(m_deviceId, formula, this));
            }
            // Clearing the selection lets the same row be tapped again; it runs even when the item
            // is not a Formula.
            this.lvw_peifang.SelectedItem = null;
        }

        private void AddPeiFang_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AddPeiFangPage(m_deviceId,this));
        }
    }
}
