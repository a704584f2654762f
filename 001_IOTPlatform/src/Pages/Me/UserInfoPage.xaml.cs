/*
 * Shows the signed-in user's profile, lets the user change the head image by camera or gallery,
 * and opens a separate page for each editable field. Each time the page appears, InitializeAsync
 * fetches the user from ApiClient and fills the labels. Every field-tap handler reads m_userInfo,
 * so taps do nothing until one fetch has succeeded. A new head image is sent in two calls: an
 * upload that returns a file name, then a call that assigns that name to the user. The push-speech
 * switch is stored in IUserPreferences under "isPushSpeech".
 */
using System;
using System.Threading.Tasks;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using zaldeVia.Services;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoPage : ContentPage
    {
        /// <summary>
        /// Set by the back handler once it has popped this page; it is never reset, so later back
        /// taps on this instance do nothing.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Null until InitializeAsync gets a status-0 reply; the tap handlers use null to mean "not
        /// loaded yet" and return early.
        /// </summary>
        private User m_userInfo = null;
       
        /// <summary>
        /// Read once when the page is built and used only by DeviceImage_Tapped; InitializeAsync
        /// reads UserImagePath again on every load.
        /// </summary>
        private readonly string path = ApiClient.GetInstance().UserImagePath;

        public UserInfoPage()
        {

            InitializeComponent();
            // The switch is set from the saved preference before the Toggled handler is attached,
            // so this first assignment does not write the value back to preferences.
            InitIsPush();
            swNetwork.Toggled += ChkRememberPassword_CheckedChanged;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page appears at once and the labels fill in later.
            // InitializeAsync catches its own exceptions. Because it runs on every appearance,
            // returning from an edit page reloads the profile.
            InitializeAsync();
        }

        void ChkRememberPassword_CheckedChanged(object sender, ToggledEventArgs e)
        {
            var checkValue = e.Value;
            swNetwork.IsToggled = checkValue;
            // The preference is written on each toggle, so the choice survives a restart;
            // InitIsPush reads it back.
            DependencyService.Get<IUserPreferences>().SetBoolean("isPushSpeech", checkValue);
        }

        private void InitIsPush()
        {

            bool checkValue = DependencyService.Get<IUserPreferences>().GetBoolean("isPushSpeech");
            swNetwork.IsToggled = checkValue;
        }

        private async Task InitializeAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetUserInfoAsync();
                // Status 0 fills the page and -2 forces a fresh login. Any other status leaves the
                // page unchanged without a message.
                if (result.Status == 0)
                {
                    m_userInfo = result.Result;
                    lblAccount.Text = m_userInfo.Account;
                    lblRealName.Text = m_userInfo.RealName;
                    lblPhone.Text = m_userInfo.Phone;
                    lblEmail.Text = m_userInfo.Email;
                    lblNickName.Text = m_userInfo.NickName;
                    lblWeixin.Text = m_userInfo.Wechat;
                    lblSign.Text = m_userInfo.Sign;
                    // Only levels 1 to 4 have a label text; any other level leaves lblLevel as it
                    // was.
                    switch (m_userInfo.Level)
                    {
                        case 1:
                            lblLevel.Text = "管理员";
                            break;
                        case 2:
                            lblLevel.Text = "测试账户";
                            break;
                        case 3:
                            lblLevel.Text = "操作员";
                            break;
                        case 4:
                            lblLevel.Text = "查看员";
                            break;
                    }
                    if (!string.IsNullOrEmpty(m_userInfo.HeadPath))
                    {
                        try
                        {
                            // The URL is the base path with HeadPath appended, for example a base
                            // ending in "/" plus "u1.jpg". Caching is off so that a head image
                            // replaced under the same name is fetched again. A malformed result
                            // throws from the Uri constructor and falls through to the default
                            // image.
                            rriDevImage.Source = new UriImageSource { CachingEnabled = false, Uri = new Uri(ApiClient.GetInstance().UserImagePath + m_userInfo.HeadPath) };

                        }
                        catch (Exception)
                        {
                            rriDevImage.Source = "head.png";
                            // The bundled default image is drawn at 0.8 scale both here and in the
                            // no-HeadPath branch.
                            rriDevImage.Scale = 0.8;

                        }
                    }
                    else
                    {
                        rriDevImage.Source = "head.png";
                        rriDevImage.Scale = 0.8;
                    }
                }
                //Token过期
                else if (result.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    // The login flag is cleared before the stack is popped, so the root page sees
                    // the user as logged out.
                    DataLogic.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                // Any exception from the fetch or from filling the page ends up here as a short
                // network-error toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together let only the first back tap call PopAsync, so quick
            // repeated taps cannot pop more than one page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        void RealName_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserInfo.RealNameModifyPage(m_userInfo.RealName));
        }

        void Phone_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserInfo.PhoneModifyPage(m_userInfo.Phone));
        }

        void Email_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserInfo.EmailModifyPage(m_userInfo.Email));
        }

        void WeChat_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserInfo.WeixinModifyPage(m_userInfo.Wechat));
        }

        void QQ_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            // The QQ edit page always opens with an empty value; no QQ field is read from
            // m_userInfo.
            Navigation.PushAsync(new UserInfo.QQModifyPage(""));
        }

        void Sign_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserInfo.SignModifyPage(m_userInfo.Sign));
        }

        void DeviceImage_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            // Tapping the image opens the full view only when a server image exists; with the
            // default image nothing happens.
            if (!string.IsNullOrEmpty(m_userInfo.HeadPath))
            {
                Navigation.PushAsync(new Setting.UserImagePage(path + m_userInfo.HeadPath));
            }
        }

        async void DevImage_Tapped(object sender, EventArgs e)
        {
            // If the sheet is dismissed, action matches neither case, pickFile stays null and the
            // method ends without uploading.
            var action = await DisplayActionSheet("", "", "", "拍照", "从相册选择");
            MediaFile pickFile = null;
            await CrossMedia.Current.Initialize();
            switch (action)
            {
                case "拍照":
                    // Taking a photo needs both camera and storage permission, as checked by
                    // CheckPermissionCammer.
                    if (await CheckPermissionCammer())
                    {
                        if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                        {
                            var cammer = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                PhotoSize = PhotoSize.Small,
                                Directory = "SjBIdrPics",
                                Name = "SjBIdr.jpg",
                            });

                            // A null result means the user left the camera without a photo, so the
                            // method returns before any upload.
                            if (cammer == null)
                            {
                                return;
                            }

                            pickFile = cammer;
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "未找到可用摄像头", "确认");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("拍照权限被拒绝");
                    }

                    break;

                case "从相册选择":
                    if (await CheckPermissionImg())
                    {
                        if (CrossMedia.Current.IsPickPhotoSupported)
                        {
                            var img = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                PhotoSize = PhotoSize.Medium
                            });
                            if (img == null)
                            {
                                return;
                            }
                            pickFile = img;
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "未获得权限读取相册", "确认");
                        }

                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
            }
            if (pickFile != null)
            {
                bool successful = false;
                try
                {
                    // First call: upload the file bytes. A status of 0 returns the server file
                    // name used by the second call.
                    var result = await ApiClient.GetInstance().PostUserHeadImageFile(pickFile);
                    if (result.status == 0)
                    {
                        // successful is set by the upload step alone, so the preview below is
                        // replaced even when the second call reports a non-zero status. When the
                        // upload status is non-zero, nothing is shown to the user.
                        successful = true;
                        var devrst = await ApiClient.GetInstance().ModifyUserHeadImageAsync(result.filename);

                        if (devrst.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功！");
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, devrst.Msg, "确定");
                        }

                    }
                }
                catch
                {
                    // An exception in either call shows an upload-failure alert and keeps the old
                    // preview.
                    await DisplayAlert(string.Empty, "设备图像上传失败", "确定");
                    successful = false;
                }

                if (successful)
                {
                    try
                    {
                        // The factory calls GetStream each time the image source loads, so it
                        // reads the picked file again instead of holding one stream.
                        rriDevImage.Source = ImageSource.FromStream(() => pickFile.GetStream());
                    }
                    catch
                    { }
                }
            }
        }

        void ModifyPassword_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new PasswordModifyPage());
        }

        void NickName_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new Setting.NickNamePage(m_userInfo.NickName));
        }

        /// <summary>
        /// Returns true only if storage permission is granted. The user is asked only when the
        /// current status is not already granted, and the request's answer for Storage decides the
        /// result.
        /// </summary>
        async Task<bool> CheckPermissionImg()
        {
            var permission = CrossPermissions.Current;
            var rd = await permission.CheckPermissionStatusAsync(Permission.Storage);
            if (rd != PermissionStatus.Granted)
            {
                rd = (await permission.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];

            }
            if (rd == PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks camera and storage together and, if either is missing, asks for both in one
        /// request. Returns true only when both end up granted.
        /// </summary>
        async Task<bool> CheckPermissionCammer()
        {
            var permission = CrossPermissions.Current;
            var cammerStatus = await permission.CheckPermissionStatusAsync(Permission.Camera);
            var photoStatus = await permission.CheckPermissionStatusAsync(Permission.Storage);
            if (cammerStatus != PermissionStatus.Granted || photoStatus != PermissionStatus.Granted)
            {
                var results = await permission.RequestPermissionsAsync(Permission.Camera, Permission.Storage);
                cammerStatus = results[Permission.Camera];
                photoStatus = results[Permission.Storage];

            }
            if (photoStatus == PermissionStatus.Granted && cammerStatus == PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other tap handlers, this one does not wait for m_userInfo, so it works before
        /// the profile has loaded.
        /// </summary>
        void DeleteAccount_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new UserCompanyInfoPage());
        }
    }
}
