/*
 * A list cell that shows and toggles whether a trigger is enabled. OnAppearing paints the checkbox
 * and label from the bound SetItemListModel and then sets b_load. After that, each checkbox change
 * sends the new state to the API, and only a successful reply updates the model and the view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api;
using IOTPlatform.Model;
using Xamarin.Essentials;
using zaldeVia.Services;

namespace IOTPlatform.ViewModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriggerViewCell : ViewCell
    {
        /// <summary>
        /// Stays false until the cell first appears, so checkbox events raised before then are
        /// ignored and never reach the API.
        /// </summary>
        private bool b_load;

        public TriggerViewCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
 
            SetItemListModel model = this.BindingContext as SetItemListModel;
            if (model != null)
            {
                UpdateOpenView(model.Used);
            }        
            // Set after UpdateOpenView so that its IsChecked assignment, which raises
            // CheckedChanged, does not send a request on first display.
            b_load = true;
        }

        private void UpdateOpenView(bool bOpen)
        {
            var model = BindingContext as SetItemListModel;
            // The label text comes from the model's StrUsed. The checkbox and label turn green
            // when bOpen is true and black otherwise.
            lbl_open.Text = model.StrUsed;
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

        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!this.b_load)
            {
                return;
            }
            var model = this.BindingContext;
            SetItemListModel itemModel = model as SetItemListModel;
            if (itemModel != null)
            {
                try
                {
                    // e.Value is the new checked state. itemModel.Used changes only on status 0,
                    // so a failed call leaves the model as it was.
                    var result = await ApiClient.GetInstance().ModifyTriggerEnabledAsync(itemModel.Id, e.Value);
                    if (result.Status == 0)
                    {
                        itemModel.Used = e.Value;
                        this.UpdateOpenView(e.Value);
                        DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("修改成功");
                        
                    }
                    else if (result.Status != -2)
                    {
                        // Any nonzero status except -2 shows the server's Msg; -2 shows nothing.
                        DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert(result.Msg);
                    }
                    
                }
                catch (Exception)
                {
                    // Every exception from the call is reported with the same network-error
                    // message.
                    DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("您的网络信号弱或网络异常");
                    return;
                }
                

            }

        }
    }
}
