/*
 * When a point is picked from the list, loads its details through a page model and opens a digital
 * or analog detail page depending on the point's type. A back button pops the navigation stack.
 * The selection handler sets IsBusy while loading, clears it again on failure and logs the
 * exception.
 */
using IOTPlatform.Models;
using IOTPlatform.Pages.PageModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        public DeviceTypePage()
        {
            InitializeComponent();
            this.Title = "Detail";
        }

        /// <summary>
        /// Purpose: ListViewからアイテムがクリックされたら詳細情報を取得し、情報（DeviceTypePagePageModel）を持ってページ遷移する。
        /// </summary>
        private async void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection carries no point, so nothing is loaded or opened.
            if (e.SelectedItem == null)
            {
                return;
            }
            try
            {
                this.IsBusy = true;
                var pointData = (Point)e.SelectedItem;
                var viewModal = new DeviceTypePagePageModel(pointData, this);
                // The model is awaited before the switch reads its PointData, so the detail page
                // receives it only after loading finishes.
                await viewModal.Inita();
                this.IsBusy = false;

                switch (viewModal.PointData.Point_Type)
                {
                    case (byte)PinType.DigitalInput:
                    case (byte)PinType.DigitalOutput:
                        await Navigation.PushAsync(new PointInfo(viewModal));
                        break;
                    case (byte)PinType.AnalogInput:
                    case (byte)PinType.AnalogOutput:
                        await Navigation.PushAsync(new PointInfoAnalog(viewModal));
                        break;
                    // Point types other than these four open no page.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // IsBusy is reset here too, because an exception during loading skips the reset
                // above.
                this.IsBusy = false;
                LogHelper.WriteExceptionLog(ex);
            }
        }
        /// <summary>
        /// Purpose: 戻るボタン
        /// </summary>
        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
