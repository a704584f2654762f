/*
 * Drives the home screen: it blocks back navigation, wires message-center and view-model events,
 * sends menu and shortcut taps to other pages, and turns a scanned code into its next step. The
 * confirm handler is the main path. It requires a chosen customer label unless the layout state is
 * 局部盘点, then hands Cache.Qr to Qrget. The returned string either gives a fixed alert or, through
 * CodeTypeHelper.QRCodeType, leads to a page or a check. PlayErr serves the error branches and the
 * balance event. State is shared through the static Cache and LocalData and through the
 * application's VMLocator.
 */
using System;
using System.CodeDom;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;
using Plugin.SimpleAudioPlayer;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Yields null whenever BindingContext is not a SideViewModel, so callers must tolerate
        /// null.
        /// </summary>
        public SideViewModel VM
        {
            get => BindingContext as SideViewModel;
        }

        /// <summary>
        /// InitializeComponent has to run first because Init reads the skCode control it creates.
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
            this.Init();
        }

        #region 禁止返回

        /// <summary>
        /// Returning true consumes the hardware back press, so the user cannot leave this page that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The navigation bar is hidden again on every appearance, and the view model is notified
        /// only if one is bound.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
            VM?.OnAppearing();
        }

        #region 初始化工作

        /// <summary>
        /// Puts the page into its starting state and registers its handlers; each message is
        /// unsubscribed before it is subscribed so that running Init again does not stack duplicate
        /// handlers.
        /// </summary>
        private void Init()
        {
            // The skCode switch stays invisible until PlayErr briefly shows it.
            this.skCode.Opacity = 0;
            Cache.CacheLabel = null;

            #region 注销成功
            // The LoginOut subscription is keyed on the Cache.LoginName string rather than on this
            // page.
            MessagingCenter.Unsubscribe<string>(Cache.LoginName, "LoginOut");
            MessagingCenter.Subscribe<string>(Cache.LoginName, "LoginOut", s =>
            {
            });
            #endregion

            #region 登录成功
            MessagingCenter.Unsubscribe<LoginModel>(this, "LoginSuccess");
            MessagingCenter.Subscribe<LoginModel>(this, "LoginSuccess", (obj) =>
            {
            });
            #endregion

            #region 显示客户(最近使用的客户)
            // Any UpdateLabel message clears the cached label, whatever BaseModel it carries.
            MessagingCenter.Unsubscribe<BaseModel>(this, "UpdateLabel");
            MessagingCenter.Subscribe<BaseModel>(this, "UpdateLabel", (obj) =>
            {
                Cache.CacheLabel = null;
            });
            #endregion

            ((App)Application.Current).VMLocator.SideViewModel.BalanceRunOut += SideViewModel_BalanceRunOut;
        }

        /// <summary>
        /// 余额为0的时候。
        /// </summary>
        private void SideViewModel_BalanceRunOut()
        {
            // Running out of balance gives the same sound-and-flash feedback as a failed scan.
            this.PlayErr();
        }

        /// <summary>
        /// Plays the error sound and flashes the switch: after 100 ms the switch is set off and
        /// made visible, and 1500 ms after that it is hidden again, so it shows from about 100 ms
        /// to 1600 ms. Each timer callback returns false, so it runs only once.
        /// </summary>
        public void PlayErr()
        {
            this.skCode.Opacity = 0;
            ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;
            player.Load(CSharpCoreHelper.IOHelper.MapPath("prompt/sound/code_err.wav"));
            player.Play();
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                this.skCode.IsToggled = false;
                this.skCode.Opacity = 1;
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(1500), () =>
                {
                    this.skCode.Opacity = 0;
                    return false;
                });
                return false;
            });
        }

        #endregion

        #region 菜单按钮

        async void btnSettings_Clicked(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new SettingsPage());
        }

        //通讯录
        void ToolbarItem_Constact_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new ConstactAdd());
        }
        #endregion

        #region 二维码加密
        /// <summary>
        /// Checks the scanned code in Cache.Qr and acts on the string that Qrget returns. Specific
        /// strings give fixed alerts; anything else is classified into a numeric code type.
        /// </summary>
        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            // In every layout state except 局部盘点, a customer label is required; a null LabelModel
            // fails this test the same way an empty Labelgid does.
            if (Cache.LayoutState != EnumState.局部盘点)
            {
                if (string.IsNullOrEmpty(Cache.LabelModel?.Labelgid))
                {
                    await this.DisplayAlert("提示", "请选择客户", "确定");
                    return;
                }
            }
            #region 调用二维码加密API
            // Loading indicators, alerts and PlayErr are marshalled onto the main thread with
            // InvokeOnMainThreadAsync.
            TaskHelper.ExecuteAsync(async () =>
            {
                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    this.LoadingShow("转换二维码中...");
                });
                // Qrget runs between showing and hiding the loading indicator, so the indicator
                // stays up for the whole call.
                var qrResult = new ERP_EN_DB_QrCodeDll().Qrget(Cache.Qr);
                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    this.LoadingHide();
                });
                if (qrResult == "Api 403")
                {
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        this.PlayErr();
                        await this.DisplayAlert("提示", "API未授权,请联系管理员", "确定");
                    });
                    return;
                }
                if (qrResult == "-99")
                {
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        this.PlayErr();
                        await this.DisplayAlert("提示", "已解绑的二维码。", "确定");
                    });
                    return;
                }
                // Unlike -99, this result shows only the alert and plays no error sound.
                if (qrResult == "-91")
                {
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await this.DisplayAlert("提示", "该二维码已解绑，请勿重复扫描！", "确定");
                    });
                    return;
                }
                
                // Besides alerting, this result sets the device model state to 9 and opens
                // DevPage(true).
                if (qrResult == "-97")
                {
                    await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await this.DisplayAlert("提示", "请先绑定客户！", "确定");
                    });
                    Cache.DevModel.State = 9;
                    await Navigation.PushAsync(new DevPage(true));
                    return;
                }
                // The remaining results are classified: type 1 opens DevPage, types 4 and 16 share
                // one branch, and every other type counts as a mismatch.
                var qr = CodeTypeHelper.QRCodeType(qrResult);
                switch (qr)
                {
                    case 1:
                        await this.Navigation.PushAsync(new DevPage());
                        break;                      
                    case 4:
                    case 16://复核单绑定工程，或者绑定客户，继续上一步的动作
                        // In the 扫描出库_安全帽 layout state the out code goes to SafetyBindPage; any
                        // other state runs Functions.Check, and the update message is sent 500 ms
                        // later, once only.
                        if (Cache.LayoutState == EnumState.扫描出库_安全帽)
                            await this.Navigation.PushAsync(new SafetyBindPage(Cache.Qr.AbtOutCode));
                        else
                        {
                            Functions.Check(Cache.Qr);
                            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, 500), () =>
                            {
                                MessagingCenter.Send("", "UpdateSalesCodeForCode");     //数据绑定
                                return false;
                            });
                        }
                        
                        break;
                    // The sound always plays, but an alert appears only when the code is non-empty
                    // and the state is neither 安全帽绑定 nor 安全帽解绑. If IsToggled is off,
                    // ScanComplement is cleared and the longer message is shown; the return inside
                    // exits only the lambda.
                    default:
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                        {
                            this.PlayErr();
                            if (!string.IsNullOrEmpty(Cache.Qr.Code) && Cache.LayoutState != EnumState.安全帽绑定 && Cache.LayoutState != EnumState.安全帽解绑)
                            {
                                if (!Cache.Qr.IsToggled)
                                {
                                    Cache.ScanComplement = false;
                                    await this.DisplayAlert("提示", "该二维码序列号不匹配，建议搜索匹配解绑,建议核对数量", "确定");
                                    return;
                                }
                                else
                                    await this.DisplayAlert("提示", "该二维码序列号不匹配", "确定");
                            }
                        });
                        break;
                }
            });
            #endregion
        }
        #endregion

        #region 快捷按钮

        /// <summary>
        /// The camera permission check runs only on iOS. A denied permission and a device that
        /// cannot take photos both lead to the same alert. Other platforms go straight to
        /// ProjectPage.
        /// </summary>
        async void btnJC_Tapped(System.Object sender, System.EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                if (cameraStatus == PermissionStatus.Granted)
                {
                    if (!CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("提示", "没有开启相机权限!", "确定");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("提示", "没有开启相机权限!", "确定");
                    return;
                }
            }
            await this.Navigation.PushAsync(new ProjectPage());
        }
        /// <summary>
        /// An empty login token opens LoginPage as a popup; otherwise the user page is pushed.
        /// </summary>
        async void btnUser_Tapped(System.Object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(LocalData.LoginToken))
                await this.PopupShow(new LoginPage());
            else
                await this.Navigation.PushAsync(new UserPage());
        }
        #endregion

        #region 切菜单页面
        /// <summary>
        /// Keeps the menu button 20 units past the background image's right edge; for example, a
        /// width of 300 gives a TranslationX of 320.
        /// </summary>
        private void BackgroundImage_SizeChanged(object sender, EventArgs e)
        {
            menuButton.TranslationX = backgroundImage.Width + 20;
        }
        #endregion

        #region 设备模板

        /// <summary>
        /// Builds a device cell in code. Its two star rows split the height 2:1, so the top row
        /// gets two thirds, and its fixed columns are 45 and 65 wide, after 10 units of left
        /// padding.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                // Spans every cell and is added to the grid first, so it forms the coloured
                // background behind the other views.
                var imageButton = new ImageButton
                {
                    CornerRadius = 6,
                    Aspect = Aspect.AspectFit
                };
                Grid.SetRow(imageButton, 0);
                Grid.SetColumn(imageButton, 0);
                Grid.SetRowSpan(imageButton, 2);
                Grid.SetColumnSpan(imageButton, 2);
                imageButton.SetBinding(ImageButton.SourceProperty, "ImageCJ");
                imageButton.SetBinding(VisualElement.BackgroundColorProperty, "CjColor");
                grid.Children.Add(imageButton);

                // Sits in the top-left cell, scaled to 85%, with a transparent background so the
                // button colour shows through.
                var image = new Image
                {
                    Scale = 0.85,
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                // The count row occupies the top-right cell and is shown or hidden by B_IsCount.
                var countLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(countLayout, 0);
                Grid.SetColumn(countLayout, 1);
                countLayout.SetBinding(VisualElement.IsVisibleProperty, "B_IsCount");

                var countTitle = new Label
                {
                    Text = "数量:",
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLayout.Children.Add(countTitle);

                var countValue = new Label
                {
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countValue.SetBinding(Label.TextProperty, "DeviceCount");
                countLayout.Children.Add(countValue);
                grid.Children.Add(countLayout);

                // The name occupies the bottom row across both columns, limited to one line.
                var nameLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(3, 0, 0, 0),
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                return grid;
            });
        }

        #endregion
    }
}
