/*
 * A list cell that shows whether its bound link item is enabled and lets the user switch it with a
 * checkbox. When the cell appears, it paints the checkbox and label from the item's Used flag,
 * then sets b_load so that later checkbox changes are sent to the server. On success it updates
 * the model and repaints; other replies show a message or nothing.
 */
using zaldeVia.Services;
using IOTPlatform.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkViewCell : ViewCell
    {
        /// <summary>
        /// Stays false until the first OnAppearing, so checkbox events raised while the initial
        /// state is applied are ignored rather than calling the API.
        /// </summary>
        private bool b_load = false;

        public LinkViewCell()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var itemModel = this.BindingContext as SetItemListModel;
            if (itemModel != null)
            {
                UpdateOpenView(itemModel.Used);
            }
            b_load = true;
        }

        private void UpdateOpenView(bool bOpen)
        {
            var itemModel = this.BindingContext as SetItemListModel;
            lbl_open.Text = itemModel.StrUsed;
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
            if (!this.b_load)
            {
                return;
            }
            var itemModel = this.BindingContext as SetItemListModel;
            if (itemModel != null)
            {
                try
                {
                    var data = await Iiot.Api.ApiClient.GetInstance().ModifyLinkIsEnableAsync(itemModel.Id, e.Value);
                    // Status 0 means success, so the model's Used flag changes only after the
                    // server accepts the change.
                    if (data.Status == 0)
                    {
                        itemModel.Used = e.Value;
                        UpdateOpenView(e.Value);
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else if (data.Status == -2)
                    {
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(data.Msg);
                    }
                }
                catch (Exception)
                {
                    // Any exception from the call ends up here, and the model is left unchanged.
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }
    }
}
