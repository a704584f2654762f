/*
 * Edits one device's sort number. The constructor fills the entry with the current number, and the
 * first edit enables Save. Save checks that the text is a positive integer and sends it to the
 * API. On success it flags the parent for a data refresh and pops back; status -2 clears the login
 * flag and returns to the root page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IOTPlatform.DataLogic;
using Iiot.Api;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Device.Setting
{
    /// <summary>
    /// 设备排序
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelSortPage : ContentPage
    {
        private int m_deviceId;
        private IDataUpdatable m_parentUpdate;

        public ModelSortPage(int devId,int orderNo, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_deviceId = devId;

            edtValue.Text = orderNo.ToString();

            m_parentUpdate = dataUpdatable;

            // Subscribed after the initial text is set, so filling in the current number does not
            // enable Save.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change enables the button; later edits leave it unchanged.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Back按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert("", "请输入排序序号", "确定");
                return;
            }
            // Surrounding spaces are trimmed first; text like "12a" or a number beyond int range
            // fails here.
            if (!int.TryParse(edtValue.Text.Trim(), out int num))
            {
                await DisplayAlert("", "排序序号无效", "确定");
                return;
            }
            // Zero and negatives such as "-3" are rejected.
            if (num <= 0)
            {
                await DisplayAlert("", "排序序号应大于0", "确定");
                return;
            }
            Result result = await ApiClient.GetInstance().ModifyDeviceSortAsync(m_deviceId, num);
            if (result.Status == 0)
            {
                // The parent's data is marked stale before this page is popped.
                m_parentUpdate.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2) //Token失效
            {
                await DisplayAlert("", "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                // Any other status shows the server's message and keeps the page open.
                await DisplayAlert("", result.Msg, "确定");
            }
        }



    }
}
