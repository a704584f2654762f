/*
 * Code-behind for a page that shows a list of alarms and three on/off switches, and lets the user
 * write a number to the device through a popup entry. Each switch handler sends a one-register
 * write through PublicResources.ChumoToggle, waits 1500 ms, reloads the status record from the
 * database into the shared PublicResources.ChumoStatusModel, and then sets the switch to the
 * stored flag. The handlers act only while the matching sw_ control is enabled, and only
 * PageFinished enables them, so it must run before any toggle reaches the device. The confirm
 * button writes the entered number, then refreshes the alarms and the stored status in the
 * background.
 */
using IOTPlatform.Helpers;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Models;
using M7Cis605mDotNetProxy;
using System.Threading.Tasks;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ChumoPingPLCPage : ContentPage
    {
        public ChumoPingPLCPage()
        {
            InitializeComponent();
#pragma warning disable CS0612
            listView.ItemsSource = PublicResources.ChumoStatusModel.Alarms;
#pragma warning restore CS0612         
            swjiaoban.PropertyChanged += Swjiaoban_PropertyChanged;
            swxifei.PropertyChanged += Swxifei_PropertyChanged;
            swlixin.PropertyChanged += Swlixin_PropertyChanged;
            // All three busy indicators start running and visible, and they stay that way until
            // PageFinished turns them off.
            indicator_1.IsRunning = true;
            indicator_1.IsVisible = true;
            indicator_2.IsRunning = true;
            indicator_2.IsVisible = true;
            indicator_3.IsRunning = true;
            indicator_3.IsVisible = true;
        }

        private DataTemplate CreateItemTemplate()
        {
            // Each cell is a grid of five rows and two columns. Rows 0, 2 and 3 share the star
            // height and hold the name, value and update time. Row 1 is a fixed 20 units for the
            // image. Row 4 is a 1-unit horizontal divider across both columns. Column 1 is a
            // 1-unit vertical divider over the first four rows.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Tapping anywhere in a cell opens the number-entry popup through text_Click.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var image = new Image();
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var valueLabel = new Label
                {
                    TextColor = Color.FromHex("#32AC38"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                grid.Children.Add(valueLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 1);
                // The divider spans rows 0 to 3 only, and its 10-unit top and bottom margins keep
                // it short of the cell edges.
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine);

                return grid;
            });
        }

        private void Swjiaoban_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler reacts only to ToggleState changes and does nothing while sw_jiaoban is
            // disabled, so the switch moving before PageFinished sends no command.
            if (e.PropertyName == nameof(Components.CustomSwitch.ToggleState) && sw_jiaoban.IsEnabled)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // This builds a write of one register at 0x9000, holding 0 for off (Left) or 1
                    // for on (Right).
                    var cmd = new M7Cis605mWriteMultipleRegistersCmd(0x9000, 1);
                    cmd.Values = new ushort[1];

                    if (swjiaoban.ToggleState == Components.CustomSwitch.ToggleStateEnum.Left)   //  关
                    {
                        cmd.Values[0] = 0x0000;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        // The 1500 ms wait runs between sending the command and reading the
                        // database, so the stored status can catch up before the switch is reset
                        // from it.
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            // ResetChumoModel takes the shared model by ref, so it can update or
                            // replace the field that the list and the other handlers read.
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            // The switch follows the stored flag, not the user's tap. For example,
                            // if the user turns it to Right but JiaoBan still reads false, it goes
                            // back to Left.
                            swjiaoban.ToggleState = (PublicResources.ChumoStatusModel.JiaoBan) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            // When no status record exists, the switch falls back to Left (off)
                            // whatever the user chose.
                            swjiaoban.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                    else                                                                                       // 开
                    {
                        cmd.Values[0] = 0x0001;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            swjiaoban.ToggleState = (PublicResources.ChumoStatusModel.JiaoBan) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            swjiaoban.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                });
            }
            
        }

        private void Swxifei_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(Components.CustomSwitch.ToggleState) && sw_xifei.IsEnabled)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The same flow as the first switch, but on register 0x9002 and the XiFei
                    // flag.
                    var cmd = new M7Cis605mWriteMultipleRegistersCmd(0x9002, 1);
                    cmd.Values = new ushort[1];

                    if (swxifei.ToggleState == Components.CustomSwitch.ToggleStateEnum.Left)    // 关
                    {
                        // Setting InputValue to "0" or "1" also raises PropertyChanged, so the
                        // popup entry's value follows this switch. A later confirm then writes
                        // that value to 0x9004 unless the user changes it.
                        InputValue = "0";
                        cmd.Values[0] = 0x0000;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            swxifei.ToggleState = (PublicResources.ChumoStatusModel.XiFei) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            swxifei.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                    else                // 开
                    {
                        InputValue = "1";
                        cmd.Values[0] = 0x0001;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            swxifei.ToggleState = (PublicResources.ChumoStatusModel.XiFei) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            swxifei.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                });
            }
            
        }

        private void Swlixin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler checks sw_lixin.IsEnabled but reads and sets swlixin.ToggleState,
            // keeping the same split between the two names as the other handlers.
            if(e.PropertyName == nameof(Components.CustomSwitch.ToggleState) && sw_lixin.IsEnabled)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // This switch writes register 0x9001 and is reset from the LiXin flag. The
                    // register order does not follow the order of the handlers.
                    var cmd = new M7Cis605mWriteMultipleRegistersCmd(0x9001, 1);
                    cmd.Values = new ushort[1];

                    if (swlixin.ToggleState == Components.CustomSwitch.ToggleStateEnum.Left)    // 关
                    {
                        cmd.Values[0] = 0x0000;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            swlixin.ToggleState = (PublicResources.ChumoStatusModel.LiXin) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            swlixin.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                    else                // 开
                    {
                        cmd.Values[0] = 0x0001;
                        PublicResources.ChumoToggle.SendReadCmd(cmd);
                        await Task.Delay(1500);
                        var Model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                        if (Model != null)
                        {
                            PublicResources.DataBaseHelper.ResetChumoModel(Model, ref PublicResources.ChumoStatusModel);
                            swlixin.ToggleState = (PublicResources.ChumoStatusModel.LiXin) ? Components.CustomSwitch.ToggleStateEnum.Right : Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                        else
                        {
                            swlixin.ToggleState = Components.CustomSwitch.ToggleStateEnum.Left;
                        }
                    }
                });
        
            }          
        }

        public void PageFinished()
        {
            // The whole block runs only while sw_jiaoban is still disabled, so it takes effect at
            // most once per page. That one check also governs whether sw_xifei and sw_lixin get
            // enabled.
            if (!sw_jiaoban.IsEnabled)
            {
                // The work is marshalled to the main thread because the caller may be on a
                // background thread, and the indicators and switches are UI elements.
                Device.BeginInvokeOnMainThread(() =>
                {
                    indicator_1.IsRunning = false;
                    indicator_1.IsVisible = false;
                    sw_jiaoban.IsEnabled = true;
                    indicator_2.IsRunning = false;
                    indicator_2.IsVisible = false;
                    sw_xifei.IsEnabled = true;
                    indicator_3.IsRunning = false;
                    indicator_3.IsVisible = false;
                    sw_lixin.IsEnabled = true;

                    // The stop label is shown whenever the machine status text differs from the
                    // one expected string, including when it is null.
                    lbl_jiting.IsVisible = (PublicResources.ChumoStatusModel.JiChuangStatus != "正常启动") ? true : false;
                });
            }
            
        }

        private void text_Click(object sender, EventArgs e)
        {
            OutClick();
            pop_view.IsVisible = true;
            // The entry is focused and set to numeric input each time the popup opens, after
            // OutClick first clears any earlier focus.
            Entry_Number.isFocus = true;
            Entry_Number.IsNumber = true;
        }

        /// <summary>
        /// This is the backing field for InputValue. It stays null until the entry or a switch
        /// handler sets it.
        /// </summary>
        private String inputInfo;
        public String InputValue
        {
            set
            {
                inputInfo = value;
                // The notification uses the literal property name, so renaming the property
                // without changing this string would stop bound views from updating.
                OnPropertyChanged("InputValue");
            }
            get
            {
                return inputInfo;
            }
        }

        // 点击确认
        private void Entry_Confirm_Clicked(object sender, EventArgs e)      // 确定
        {
            // An empty or null input becomes 0. Text that is not an integer makes Convert.ToInt32
            // throw here, before any command is sent.
            var inputArtinNumber = String.IsNullOrEmpty(InputValue) ? 0 : Convert.ToInt32(InputValue);
            var cmd = new M7Cis605mWriteMultipleRegistersCmd(0x9004, 1);
            cmd.Values = new ushort[1];
            // Convert.ToUInt16 throws OverflowException for values below 0 or above 65535. For
            // example, "12" goes out as the single register value 12 at 0x9004.
            cmd.Values[0] = Convert.ToUInt16(inputArtinNumber);
            PublicResources.ChumoToggle.SendReadCmd(cmd);
            // Thread.Sleep blocks the calling thread, which is the UI thread for a click handler,
            // for 1500 ms. The popup therefore stays visible until the wait ends.
            System.Threading.Thread.Sleep(1500);
            pop_view.IsVisible = false;

            Task.Run(() =>
            {
                // The shared ChuoStatusLock keeps this read-and-save from overlapping other code
                // that takes the same lock.
                lock (PublicResources.ChuoStatusLock)
                {
                    try
                    {
                        var alarm = PublicResources.chumo_Api.ReadYaRuChuoLanArtinsArramCmd(PublicResources.P_ChumoChangjia, PublicResources.ChumoToggle);
                        PublicResources.DataBaseHelper.SaveChumoStatusModel(alarm);
                    }
                    catch (Exception ee)
                    {
                        // Any exception from the read or the save is swallowed, so a failed
                        // refresh leaves the stored record unchanged and gives no feedback.
                        ee.ToString();
                    }
                }
            });

            Device.BeginInvokeOnMainThread(async () => 
            {
                // The 1000 ms delay is not tied to the background task finishing, so the query
                // returns whatever record is stored at that moment.
                await Task.Delay(1000);

                var model = await PublicResources.DataBaseHelper.QueryChumoStatusModel();
                PublicResources.DataBaseHelper.ResetChumoModel(model, ref PublicResources.ChumoStatusModel);
                // The control stack is shown only when the refreshed shared model reports Setting
                // as true.
                stack_control.IsVisible = (PublicResources.ChumoStatusModel.Setting) ? true : false;
            });
        }
        
        // 点击取消
        private void Entry_Cancel_Clicked(object sender, EventArgs e)               // 取消
        {
            pop_view.IsVisible = false;
            // Cancel closes the popup and drops focus but keeps InputValue, so the next confirm
            // can still send the last typed or switch-set value.
            Entry_Number.isFocus = false;
        }

        // 点击任何区域(1)
        private void OutClick()
        {
            // Clearing focus here is shared by the cell tap and the background tap, so each path
            // starts from an unfocused entry.
            Entry_Number.isFocus = false;
        }

        // 点击任何区域(2)
        private void groupView_Clicked(object sender, EventArgs e)
        {
            OutClick();
            // Tapping outside the entry hides the popup without sending anything, the same as
            // Cancel.
            pop_view.IsVisible = false;
        }
    }
}
