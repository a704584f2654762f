/*
 * Shows one land's details bound to staLand, reloading them from the API when the page is built
 * and again on appearing whenever the shared IDataUpdatable's IsDataReUpdate flag is set. That
 * same object is passed on to ModifyLandInfoPage, and a successful delete sets its flag. Tapping a
 * detail row opens an editor for that field, and delete first checks the user's level and asks for
 * confirmation.
 */
using System;
using Iiot.Api;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;


namespace IOTPlatform.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandsInfoPage : ContentPage
    {
        /// <summary>
        /// Set after the first back pop so repeated taps do not pop the navigation stack twice.
        /// </summary>
        private bool m_disposed = false;
        private Land m_land;
        private IDataUpdatable m_parentReload;
        public LandsInfoPage(Land land, IDataUpdatable updatable)
        {
           
            InitializeComponent();
            this.m_land = land;
            m_parentReload = updatable;
            // Not awaited, so the constructor returns before the reload finishes and the binding
            // is set later.
            GetLandInfo();

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            //if true then  it is required to  refresh this page;
            if(m_parentReload.IsDataReUpdate)
            {
                await GetLandInfo();
            }
            
        }

        private async System.Threading.Tasks.Task GetLandInfo()
        {
            // to refresh the land info;
            var task1 = await ApiClient.GetInstance().GetLandByIdAsync(m_land.Id);
            // Only a Status of 0 replaces m_land and rebinds; any other response or null leaves
            // the previous data shown.
            if (task1 != null && task1.Status == 0)
            {
                // handle the info change
                m_land = task1.Result;
                staLand.BindingContext = m_land;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock(this)
            {
                if(!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private async void BtnRenve_Click(object sender, EventArgs e)
        {

            // to check the user permission
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(String.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await this.DisplayAlert(String.Empty, "是否要删除地块?", "是", "否"))
                {
                    await ApiClient.GetInstance().DeleteLandProgramAsync(this.m_land.Id);
                    // Reached only when the delete call does not throw; a failure skips the flag
                    // and the pop and shows the network alert instead.
                    m_parentReload.IsDataReUpdate = true;
                    await this.Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void Info_Tapped(object sender, EventArgs e)
        {
            // Stays empty when the sender is not one of the six rows, and the editor is still
            // opened with that empty key.
            string name_key = "";
            StackLayout sta = sender as StackLayout;
            if (sta != null)
            {
                if (sta == stack_name)
                {
                    name_key = "Name";
                }
                else if (sta == stack_alt)
                {
                    name_key = "Altitude";
                }
                else if (sta == stack_area)
                {
                    name_key = "Area";
                }
                else if (sta == stack_crop)
                {
                    name_key = "Crop";
                }
                else if (sta == stack_soil)
                {
                    name_key = "SoilType";
                }
                else if (sta == stack_desc)
                {
                    name_key = "Description";
                }
            }
           
            Navigation.PushAsync(new ModifyLandInfoPage(m_land,name_key,m_parentReload));
        }
    }
}
