/*
 * Shows one trigger in a list cell, with a check box and status label for its on/off state, and
 * sends toggles through the API client. OnAppearing paints the view from the bound model's Status
 * and only then sets the load flag, so check-box events before that point are ignored. After load,
 * a user toggle builds a trigger from the model with the new status and sends it. On success it
 * updates the model and view, while server errors and exceptions show only a short alert.
 */
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using Iiot.Api;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJTriggerViewCell : ViewCell
    {
        /// <summary>
        /// Stays false until OnAppearing has set the initial check state, so the IsChecked change
        /// made there does not start a save.
        /// </summary>
        private bool b_load = false;

        public SFJTriggerViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SFJTriggerModel itemModel = this.BindingContext as SFJTriggerModel;
            if (itemModel != null)
            {
                // Status 1 paints the open state, and any other value paints the closed state.
                UpdateOpenView(itemModel.Status == 1 ? true : false);
            }
            b_load = true;
        }

        private void UpdateOpenView(bool bOpen)
        {
            SFJTriggerModel itemModel = this.BindingContext as SFJTriggerModel;
            // The label text comes from the model's StrStatus, not from bOpen.
            lbl_open.Text = itemModel.StrStatus;

            if (bOpen)
            {
                check_box.IsChecked = true;
                check_box.Color = Color.Green;
                lbl_open.TextColor = Color.Green;
            }
            else
            {
                check_box.Color = Color.Black;
                lbl_open.TextColor = Color.Black;
            }
        }

        private async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!b_load)
                return;

            object bindingContext = this.BindingContext;
            SFJTriggerModel itemModel = bindingContext as SFJTriggerModel;
            if (itemModel != null)
            {
                try
                {
                    SFJTrigger trigger = new SFJTrigger()
                    {
                        Id = itemModel.Id,
                        Name = itemModel.Name,

                        DeviceCode = itemModel.DeviceCode,
                        PointName = itemModel.PointName,
                        PointRegister = itemModel.PointRegister,
                        DeviceName = itemModel.DeviceName,
                        Cdtn = itemModel.Cdtn,
                        ParamA = itemModel.ParamA,
                        ParamB = itemModel.ParamB,
                        AlarmLevel = itemModel.AlarmLevel,
                        Status = e.Value ? 1 : 0
                    };

                    Result result = await ApiClient.GetInstance().PutWaterFertilizerTriggerAsync(itemModel.SFJ_DeviceId, itemModel.Id, trigger);
                    // A server Status of 0 means success. Only then are the model's Status and the
                    // view changed, so a rejected update keeps the old Status.
                    if (result.Status == 0)
                    {
                        itemModel.Status = e.Value ? 1 : 0;

                        UpdateOpenView(e.Value);
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
                catch (Exception)
                {
                    // Any exception from the call shows the network alert and leaves the model
                    // unchanged.
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }

    }
}
