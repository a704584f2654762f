/*
 * Edits one attribute of a land record, picked by a string key the caller passes in. The
 * constructor uses the key to set the labels, fills the entry with the current value, and then
 * attaches a handler that enables saving. On save, the trimmed text is checked (numeric keys only)
 * and sent to the API method that matches the key. On status 0 the parent's reload flag is set and
 * the page closes. On -2 the user is logged out and returned to the root page. Any other status
 * shows the server message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Utils;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyLandInfoPage : ContentPage
    {
        /// <summary>
        /// Record being edited; only its Id is sent on save.
        /// </summary>
        Land m_land;
        /// <summary>
        /// One of Name, Altitude, Area, Crop, SoilType or Description; it picks both the labels and
        /// the API call.
        /// </summary>
        string m_typeParam;
        /// <summary>
        /// Set to need a reload after a successful save.
        /// </summary>
        IDataUpdatable m_parentReload;

        public ModifyLandInfoPage(Land land, string param, IDataUpdatable updatable)
        {
            InitializeComponent();
            m_typeParam = param;
            m_land = land;

            // The initial text is assigned before TextChanged is attached, so loading the value
            // does not enable the save button.
            UpdateData(param);
            edtValue.Text = land.GetValue(param).ToString();
            edtValue.TextChanged += EdtValue_TextChanged;

            m_parentReload = updatable;
        }

        //返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        //输入框中的值改变
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes anything; after that the button is already enabled.
            if (!this.btnSave.IsEnabled)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }

        //根据参数更新界面
        private void UpdateData(string typeParam)
        {
            // An unrecognised key leaves only this prefix in both labels.
            string text = "地块";
            if (typeParam == "Name")
            {
                text += "名称";
            }
            else if (typeParam == "Altitude")
            {
                text += "经纬度";
            }
            else if (typeParam == "Area")
            {
                text += "面积";
            }
            else if (typeParam == "Crop")
            {
                text += "覆盖物";
            }
            else if (typeParam == "SoilType")
            {
                text += "土壤类型";
            }
            else if (typeParam == "Description")
            {
                text += "地块描述";
            }

            this.lbl_title.Text = "修改" + text;
            this.lbl_text.Text = text;
        }

        //保存
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(String.Empty, "请输入信息", "确定");
                return;
            }

            string text = edtValue.Text.Trim();
            // Stays null for an unrecognised key, so the save then does nothing and shows no
            // message.
            Result result = null;
            if (m_typeParam == "Name")
            {
                result = await Iiot.Api.ApiClient.GetInstance().ModifyLandNameAsync(m_land.Id, text);
            }
            else if (m_typeParam == "Altitude")
            {
                // Failing input shows a short toast and returns before any API call.
                if (!BitUtils.IsNumeric(text))
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入海拔数字！");
                    return;
                }
                result = await ApiClient.GetInstance().ModifyLandAltitudeAsync(m_land.Id, text);
            }
            else if (m_typeParam == "Area")
            {
                // Same early return as for altitude, using the integer check instead.
                if (!BitUtils.IsVoildInt(text))
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入面积正整数！");
                    return;
                }
                result = await ApiClient.GetInstance().ModifyLandAreaAsync(m_land.Id, text);
            }
            else if (m_typeParam == "Crop")
            {
                result = await Iiot.Api.ApiClient.GetInstance().ModifyLandCropAsync(m_land.Id, text);
            }
            else if (m_typeParam == "SoilType")
            {
                result = await Iiot.Api.ApiClient.GetInstance().ModifyLandSoilTypeAsync(m_land.Id, text);
            }
            else if (m_typeParam == "Description")
            {
                result = await Iiot.Api.ApiClient.GetInstance().ModifyLandDescAsync(m_land.Id, text);
            }

            if (result != null)
            {
                if (result.Status == 0)
                {
                    // The flag is set before popping, so it is already in place when control goes
                    // back to the parent.
                    m_parentReload.IsDataReUpdate =true;
                    await Navigation.PopAsync();
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                    // The cached login flag is cleared before navigating to the root page.
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert(String.Empty, result.Msg, "确定");
                }
            }
        }
    }
}
