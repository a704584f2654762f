/*
 * Handles the popup for editing one point's value on this page. ShowPopViews shows or hides the
 * overlay, the group view and the entry popup, and Button_Clicked sends the typed number through
 * ApiClient and then closes the popup. m_selectModel holds the point being edited, and tapping the
 * background closes the popup without saving.
 */
using System;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // The placeholder shows the given default as a hint, and hiding the popup leaves
                // both the placeholder and the typed text as they are.
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused first, and the popup stays open.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Any other button skips saving and falls through to closing the popup.
            if ((Button)sender == Entry_Confirm)
            {
                try
                {
                    string input = Entry_Number.Text;
                    if (string.IsNullOrEmpty(input))
                    {
                        // Empty input closes the popup but returns before the keyboard is hidden.
                        this.ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    if (BitUtils.IsNumeric(input))
                    {
                        var retint = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, input);
                        if (retint.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            // The local model changes only when the server returns Status 0, so a
                            // failed write leaves the shown value as it was.
                            m_selectModel.Value = input;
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
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            // Non-numeric input, failed writes and exceptions also reach this line and close the
            // popup.
            this.ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
    }
}
