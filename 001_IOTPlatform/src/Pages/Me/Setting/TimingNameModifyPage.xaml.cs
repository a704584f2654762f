/*
 * Lets the user rename one timing program. The constructor keeps the program id and fills the
 * editor with the current name, and the first edit afterwards turns the save button on. Saving
 * checks the user's level and that the text isn't empty, then sends the trimmed name to the API.
 * The result status decides whether the page closes, the session returns to the root page, or the
 * server message is shown.
 */
using IOTPlatform.DataLogic;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingNameModifyPage : ContentPage
    {
        private readonly long m_id = 0;
        public TimingNameModifyPage(long id, string name)
        {
            InitializeComponent();


            m_id = id;
            edtValue.Text = name;
            // The handler is attached only after the initial text is set, so prefilling the name
            // does not enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }



        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 输入框内容发生变化时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button; later edits find it already enabled and do
            // nothing.
            if (!btnSave.IsEnabled)
            {
                //保存按钮初始化
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        #region 保存按钮
        /// <summary>
        /// 保存按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // A higher level number means fewer rights: level 3 may save, while level 4 gets the
            // alert and nothing is sent.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }

            string name = edtValue.Text.Trim();

            //修改定时名称
            Iiot.Api.Result backModel = await Iiot.Api.ApiClient.GetInstance().ModifyTimingProgramsNameAsync(m_id, name);

            if (backModel.Status == 0)
            {
                //修改成功
                await Navigation.PopAsync();
            }
            else if (backModel.Status == -2)
            {
                //登录超时，回到登录界面
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // The cached login flag is cleared before navigating to the root.
                CommonCache.GetInstance().Islogin = false;
                //清除任务栈
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, backModel.Msg, "确定");
            }
        }
        #endregion
    }
}
