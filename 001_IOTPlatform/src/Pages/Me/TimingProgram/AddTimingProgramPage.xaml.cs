/*
 * Collects the inputs for a new timing program and submits them: a name from the text field, a
 * gateway picked from a device list, and a set of weekdays. Gateway_Tapped loads devices into an
 * overlay list, and tapping an entry stores its Id and closes the overlay. The seven day buttons
 * switch between two colours and each adds or removes one bit in m_weekMode. BtnSave_Click checks
 * permission and that all three values are set, then calls AddTimingProgramAsync and leaves the
 * page on success.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimingProgramPage : ContentPage
    {
        /// <summary>
        /// Set after the first back tap so that later taps do not call PopAsync again; nothing
        /// resets it.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Id of the chosen gateway; it stays 0 until a list item is tapped, and save treats 0 as
        /// not chosen.
        /// </summary>
        private long m_RoundDeviceId;
        /// <summary>
        /// Bit mask of the chosen days: Sunday 1, Monday 2, Tuesday 4, Wednesday 8, Thursday 16,
        /// Friday 32, Saturday 64. For example, Monday, Wednesday and Friday give 2 + 8 + 32 = 42.
        /// </summary>
        private int m_weekMode;
        /// <summary>
        /// Each flag records that its day's bit was added, so a day is only subtracted after it was
        /// added. The digit matches the day: 0 is Sunday and 1 is Monday.
        /// </summary>
        bool isValue1;
        bool isValue2;
        bool isValue3;
        bool isValue4;
        bool isValue5;
        bool isValue6;
        bool isValue0;

        public AddTimingProgramPage()
        {
            InitializeComponent();
            // Typing a name is the only thing that enables the save button.
            lbl_pointsName.TextChanged += EdtValue_TextChanged;
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        /// <summary>
        /// Runs on every change to the name, but only the first change while the button is disabled
        /// does any work: it turns the button white and enables it.
        /// </summary>
        void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Checked inside the lock, so only the first of several quick taps pops the page.
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private async void Gateway_Tapped(object sender, EventArgs e)
        {
            await DealwithData();
        }
        /// <summary>
        /// Fills the gateway overlay. A non-zero status or an exception only shows a toast, and the
        /// overlay still opens with whatever list was built, which may be empty.
        /// </summary>
        private async System.Threading.Tasks.Task DealwithData()
        {
            var itemsource = new List<DeviceListItemModel>();
            try
            {
                // The interpolation yields the literal query "parentId=0".
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync($"parentId={0}");
                if (result.Status == 0)
                {
                    // A null result with status 0 leaves the list empty and raises no error.
                    if (result.Result != null)
                        foreach (var item in result.Result)
                        {
                            itemsource.Add(new DeviceListItemModel()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                ComCode = item.ComCode
                            });
                        }
                }
                else
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // The overlay is shown before the list is filled.
            UpdateDataTypeView(true);
            // Clearing the old binding first means the view rebuilds from the new list.
            this.type_listview.ItemsSource = null;
            this.type_listview.ItemsSource = itemsource;
            // Each row is given 50 units of height, so 4 devices make the list 200 tall and no
            // devices make it 0.
            this.type_listview.HeightRequest = itemsource.Count * 50;
        }
        /// <summary>
        /// Shows or hides the three views that together make up the selection overlay.
        /// </summary>
        private void UpdateDataTypeView(bool show)
        {
            if (show)
            {
                this.typeGroupStack.IsVisible = true;
                this.bgStack.IsVisible = true;
                this.groupView.IsVisible = true;
            }
            else
            {
                this.typeGroupStack.IsVisible = false;
                this.bgStack.IsVisible = false;
                this.groupView.IsVisible = false;
            }
        }
        /// <summary>
        /// A day's state is read from its background colour. Transparent means off, so a tap turns
        /// it white, swaps in the highlighted image and adds the bit. White means on, so a tap
        /// reverses all three. Any other colour does nothing.
        /// </summary>
        void BtnMonday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnMonday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnMonday.BackgroundColor = Color.White;
                BtnMonday.ImageSource = "Monday1.png";
                isValue1 = true;
                // The addition does not check isValue1. It relies on the transparent background
                // only appearing while the bit is clear.
                m_weekMode += 2;
            }
            else if (BtnMonday.BackgroundColor == Color.White)
            {
                BtnMonday.BackgroundColor = Color.FromHex("#00000000");
                BtnMonday.ImageSource = "Monday.png";
                // Without this guard, a button that started out white would subtract a bit it
                // never added.
                if (isValue1)
                {
                    m_weekMode -= 2;
                    isValue1 = false;
                }
            }
        }

        void BtnTuesday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnTuesday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnTuesday.BackgroundColor = Color.White;
                BtnTuesday.ImageSource = "Tuesday1.png";
                isValue2 = true;
                m_weekMode += 4;
            }
            else if (BtnTuesday.BackgroundColor == Color.White)
            {
                BtnTuesday.BackgroundColor = Color.FromHex("#00000000");
                BtnTuesday.ImageSource = "Tuesday.png";
                if (isValue2)
                {
                    m_weekMode -= 4;
                    isValue2 = false;
                }
            }
        }

        void BtnWednesday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnWednesday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnWednesday.BackgroundColor = Color.White;
                BtnWednesday.ImageSource = "Wednesday1.png";
                isValue3 = true;
                m_weekMode += 8;
            }
            else if (BtnWednesday.BackgroundColor == Color.White)
            {
                BtnWednesday.BackgroundColor = Color.FromHex("#00000000");
                BtnWednesday.ImageSource = "Wednesday.png";
                if (isValue3)
                {
                    m_weekMode -= 8;
                    isValue3 = false;
                }
            }
        }

        void BtnThursday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnThursday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnThursday.BackgroundColor = Color.White;
                BtnThursday.ImageSource = "Thursday1.png";
                isValue4 = true;
                m_weekMode += 16;
            }
            else if (BtnThursday.BackgroundColor == Color.White)
            {
                BtnThursday.BackgroundColor = Color.FromHex("#00000000");
                BtnThursday.ImageSource = "Thursday.png";
                if (isValue4)
                {
                    m_weekMode -= 16;
                    isValue4 = false;
                }
            }
        }

        void BtnFriday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnFriday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnFriday.BackgroundColor = Color.White;
                BtnFriday.ImageSource = "Friday1.png";
                isValue5 = true;
                m_weekMode += 32;
            }
            else if (BtnFriday.BackgroundColor == Color.White)
            {
                BtnFriday.BackgroundColor = Color.FromHex("#00000000");
                BtnFriday.ImageSource = "Friday.png";
                if (isValue5)
                {
                    m_weekMode -= 32;
                    isValue5 = false;
                }
            }
        }

        void BtnSaturday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnSaturday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnSaturday.BackgroundColor = Color.White;
                BtnSaturday.ImageSource = "Saturday1.png";
                isValue6 = true;
                m_weekMode += 64;
            }
            else if (BtnSaturday.BackgroundColor == Color.White)
            {
                BtnSaturday.BackgroundColor = Color.FromHex("#00000000");
                BtnSaturday.ImageSource = "Saturday.png";
                if (isValue6)
                {
                    m_weekMode -= 64;
                    isValue6 = false;
                }
            }
        }

        /// <summary>
        /// Sunday uses the lowest bit, 1, while the weekdays use 2 through 64.
        /// </summary>
        void BtnSunday_Click(System.Object sender, System.EventArgs e)
        {
            if (BtnSunday.BackgroundColor == Color.FromHex("#00000000"))
            {
                BtnSunday.BackgroundColor = Color.White;
                BtnSunday.ImageSource = "Sunday1.png";
                isValue0 = true;
                m_weekMode += 1;
            }
            else if (BtnSunday.BackgroundColor == Color.White)
            {
                BtnSunday.BackgroundColor = Color.FromHex("#00000000");
                BtnSunday.ImageSource = "Sunday.png";
                if (isValue0)
                {
                    m_weekMode -= 1;
                    isValue0 = false;
                }
            }
        }
        private void SlBack_Tapped(object sender, EventArgs e)
        {
            UpdateDataTypeView(false);
        }
        /// <summary>
        /// Tapping a row records its name and Id. A row that is not a DeviceListItemModel leaves
        /// the previous choice as it was. The overlay closes in either case.
        /// </summary>
        private void DataType_listView_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as DeviceListItemModel;
            if (item != null)
            {
                lblBingingGateway.Text = item.Name;
                m_RoundDeviceId = item.Id;
            }
            UpdateDataTypeView(false);
        }
        /// <summary>
        /// Checks are made in order: the user's level, then the required fields, then the API call.
        /// Each failure shows one alert and returns before anything is sent.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            var api = ApiClient.GetInstance();
            // Users whose level is above 3 get a no-permission alert and nothing is validated or
            // sent.
            if (api.Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // The name, at least one day (a non-zero mask) and a gateway are required. The
                // description is optional and is passed as it is.
                if (string.IsNullOrEmpty(lbl_pointsName.Text) || m_weekMode == 0 || m_RoundDeviceId == 0)
                {
                    await DisplayAlert(string.Empty, "有空余项，请重新填写", "确定");
                    return;
                }

                Iiot.Api.Result result = await api.AddTimingProgramAsync(lbl_pointsName.Text, m_RoundDeviceId, m_weekMode, lbl_description.Text);
                if (result.Status == 0)
                {
                    // The page is popped before the success toast appears, so the toast shows over
                    // the previous page.
                    await this.Navigation.PopAsync();
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("添加成功");
                }
                else
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("");
            }
        }
    }
}
