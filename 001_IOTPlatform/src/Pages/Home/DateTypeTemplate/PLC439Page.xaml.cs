/*
 * Handles the value-edit popup of a point page: the confirm button checks the user's level,
 * validates the typed number, writes it through ApiClient and copies it into the selected model on
 * success. Both the button handler and a background tap end by calling ShowPopViews(false, "").
 */
namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    using zaldeVia.Services;
    using IOTPlatform.Model;
    using IOTPlatform.Services;
    using IOTPlatform.Utils;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class PLC439Page : ContentPage
    {
           private async void Button_Clicked(object sender, EventArgs e)
        {
            // Levels above 3 are refused before any input is read, so no write is attempted.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Any other sender skips the write and goes straight to the shared cleanup below.
            if (sender == Entry_Confirm)
            {
                try
                {
                    var strNum = Entry_Number.Text;
                    if (string.IsNullOrEmpty(strNum))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    else
                    {
                        if (BitUtils.IsNumeric(strNum))
                        {
                            var iot = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, strNum);
                            // Only status 0 updates the local model, so a failed write leaves the
                            // shown value unchanged.
                            if (iot.Status == 0)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                m_selectModel.Value = strNum;
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("修改失败");
                            }
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                        }
                    }
                }
                catch (Exception)
                {
                    // A thrown exception shows the same failure toast as a nonzero status.
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            // Reached after success, failure or non-numeric input; the empty-input path already
            // returned.
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
    }
}
