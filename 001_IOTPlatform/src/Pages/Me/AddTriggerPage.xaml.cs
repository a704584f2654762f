/*
 * Builds the trigger and alert settings page entirely in code, with no XAML. A scroll view holds
 * the rows for name, trigger device and data point, condition, values, enable flags, alarm
 * methods, alarm content and linkage. Over that, an AbsoluteLayout stacks a dark mask, a white
 * rounded box and three hidden list popups for devices, data points and conditions. Controls are
 * wired to the page's handlers, and every field is registered by name in the page's name scope,
 * with StyleId filled only when it is empty.
 */
using IOTPlatform.Views;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// 添加触发条件页面
    /// </summary>
    public partial class AddTriggerPage : ContentPage
    {
        #region 控件

        /// <summary>
        /// Starts disabled, so saving is impossible until something sets IsEnabled.
        /// </summary>
        Button btnSave;
        Entry lbl_entryName;
        PlaceholderEntry one_entry_ld1;
        PlaceholderEntry one_entry_ld2;
        StackLayout stack_condition;
        Label lbl_condition;
        /// <summary>
        /// entry_a and entry_b start hidden, since ValueEntry sets IsVisible to false.
        /// </summary>
        CustomEntry entry_a;
        CustomEntry entry_b;
        CheckBox check_alert;
        Label lbl_alert;
        CheckBox check_open;
        Label lbl_open;
        CheckBox check_app;
        CheckBox check_mesg;
        CheckBox check_email;
        StackLayout StackSort;
        Entry lbl_alert_content;
        StackLayout stackDeviceModel;
        Switch sw_liandong;
        Grid stack_param;
        PlaceholderEntry entry_ld1;
        PlaceholderEntry entry_ld2;
        StackLayout ldparam_line;
        Grid stack_type;
        Label lbl_liandong_kz;
        /// <summary>
        /// IsToggled is bound to "Used" on whatever binding context this switch inherits.
        /// </summary>
        Switch sw_liandong_value;
        /// <summary>
        /// All of these start hidden. The popups sit centered at 70% by 70% of the page, on top of
        /// groupView at 80% by 70%.
        /// </summary>
        StackLayout bgStack;
        BoxView groupView;
        StackLayout groupStack;
        ListView dev_listview;
        StackLayout pointStack;
        ListView point_listview;
        StackLayout conditionStack;
        ListView condition_listview;

        #endregion

        /// <summary>
        /// 构建页面布局
        /// </summary>
        private void InitializeComponent()
        {
            var green = Color.FromHex("#32AC38");
            var lineColor = Color.FromHex("#EAEBEB");
            var thumbColor = Color.FromHex("#B0C4DE");
            double checkScale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1;
            double switchScale = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android ? 1.2 : 1;

            StackLayout Separator() => new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) };

            Label CaptionLabel(string text) => new Label { Text = text, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };

            Label GreenLabel(string text) => new Label { Text = text, FontSize = 14, TextColor = green, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };

            Label DashLabel() => new Label { Text = "—", FontAttributes = FontAttributes.Bold, BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center };

            PlaceholderEntry SelectEntry(string placeholder) => new PlaceholderEntry { Placeholder = placeholder, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14, Margin = new Thickness(0, 5, 0, 5), PlaceholderColor = Color.LightGray, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };

            CustomEntry ValueEntry(string placeholder) => new CustomEntry { IsVisible = false, Placeholder = placeholder, HorizontalTextAlignment = TextAlignment.Center, FontSize = 14, Margin = new Thickness(0, 5, 0, 5), PlaceholderColor = Color.LightGray, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };

            StackLayout RowStack() => new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HeightRequest = 50, Padding = new Thickness(10, 0, 10, 0) };

            StackLayout CheckStack() => new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, Padding = new Thickness(0, 0, 10, 0) };

            StackLayout ListPopup(string title, ListView listView)
            {
                var headerGrid = new Grid
                {
                    Padding = new Thickness(4),
                    RowDefinitions = { new RowDefinition { Height = 32 } },
                    ColumnDefinitions = { new ColumnDefinition { Width = 20 }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 20 } }
                };
                headerGrid.Children.Add(new Label { Margin = new Thickness(0, 5, 0, 0), Text = title, HeightRequest = 30, FontSize = 14, TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand }, 1, 0);

                return new StackLayout
                {
                    IsVisible = false,
                    Children =
                    {
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.White,
                            Children =
                            {
                                new StackLayout
                                {
                                    HeightRequest = 40,
                                    Margin = new Thickness(5, 5, 5, 0),
                                    Children =
                                    {
                                        headerGrid,
                                        new StackLayout { Margin = new Thickness(5, 0, 5, 0), HeightRequest = 1, BackgroundColor = lineColor }
                                    }
                                },
                                listView
                            }
                        }
                    }
                };
            }

            //标题栏
            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                RowDefinitions = { new RowDefinition { Height = 44 } },
                ColumnDefinitions = { new ColumnDefinition { Width = 60 }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 60 } }
            };
            var backStack = new StackLayout
            {
                Children = { new Image { Source = "back.png", Scale = 0.5, Margin = new Thickness(-10, 0, 0, 0), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand } }
            };
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            titleGrid.Children.Add(backStack, 0, 0);
            titleGrid.Children.Add(new Label { Text = "添加预警设置", TextColor = Color.White, FontSize = 14, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }, 1, 0);
            btnSave = new Button { Text = "保存", FontSize = 14, WidthRequest = 60, HeightRequest = 36, TextColor = green, BackgroundColor = Color.White, IsEnabled = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);
            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            //名称
            lbl_entryName = new Entry { FontSize = 14, Placeholder = "输入名称", WidthRequest = 220, PlaceholderColor = Color.LightGray, HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            var nameStack = RowStack();
            nameStack.Children.Add(CaptionLabel("名称"));
            nameStack.Children.Add(lbl_entryName);

            //触发设备
            var triggerGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 150 }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = 80 } }
            };
            one_entry_ld1 = SelectEntry("选择设备");
            one_entry_ld1.Focused += OneEntry_Focused;
            one_entry_ld2 = SelectEntry("选择数据点");
            one_entry_ld2.Focused += OneEntry2_Focused;
            triggerGrid.Children.Add(CaptionLabel("触发设备"), 0, 0);
            triggerGrid.Children.Add(one_entry_ld1, 1, 0);
            triggerGrid.Children.Add(DashLabel(), 2, 0);
            triggerGrid.Children.Add(one_entry_ld2, 3, 0);

            //触发条件
            stack_condition = RowStack();
            var conditionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            conditionTap.Tapped += CondtionTapGestureRecognizer_Tapped;
            stack_condition.GestureRecognizers.Add(conditionTap);
            lbl_condition = new Label { HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            stack_condition.Children.Add(CaptionLabel("触发条件"));
            stack_condition.Children.Add(lbl_condition);

            //触发值
            var valueGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 80 }, new ColumnDefinition { Width = 80 } }
            };
            entry_a = ValueEntry("A");
            entry_b = ValueEntry("B");
            valueGrid.Children.Add(CaptionLabel("触发值"), 0, 0);
            valueGrid.Children.Add(entry_a, 1, 0);
            valueGrid.Children.Add(entry_b, 2, 0);

            //是否开启
            var openLine = Separator();
            openLine.IsVisible = false;
            var openStack = RowStack();
            openStack.VerticalOptions = LayoutOptions.Fill;
            openStack.IsVisible = false;
            openStack.Children.Add(CaptionLabel("是否开启"));
            check_alert = new CheckBox { IsChecked = true, Scale = checkScale, Color = green };
            lbl_alert = GreenLabel("保存报警");
            var alertStack = CheckStack();
            alertStack.IsVisible = false;
            alertStack.Children.Add(check_alert);
            alertStack.Children.Add(lbl_alert);
            openStack.Children.Add(alertStack);
            check_open = new CheckBox { IsChecked = true, Scale = checkScale, Color = green };
            lbl_open = GreenLabel("开启");
            var openCheckStack = CheckStack();
            openCheckStack.Children.Add(check_open);
            openCheckStack.Children.Add(lbl_open);
            openStack.Children.Add(openCheckStack);

            //报警方式
            var alarmTypeStack = RowStack();
            alarmTypeStack.Children.Add(CaptionLabel("报警方式"));
            check_app = new CheckBox { IsChecked = true, Scale = checkScale, Color = green };
            check_app.CheckedChanged += CheckAlm_CheckedChanged;
            var appStack = CheckStack();
            appStack.Children.Add(check_app);
            appStack.Children.Add(GreenLabel("APP"));
            alarmTypeStack.Children.Add(appStack);
            check_mesg = new CheckBox { Scale = checkScale, Color = green };
            check_mesg.CheckedChanged += CheckAlm_CheckedChanged;
            var mesgStack = CheckStack();
            mesgStack.Children.Add(check_mesg);
            mesgStack.Children.Add(GreenLabel("短信"));
            alarmTypeStack.Children.Add(mesgStack);
            check_email = new CheckBox { Scale = checkScale, Color = green };
            check_email.CheckedChanged += CheckAlm_CheckedChanged;
            var emailStack = CheckStack();
            emailStack.Children.Add(check_email);
            emailStack.Children.Add(GreenLabel("邮件"));
            alarmTypeStack.Children.Add(emailStack);

            //报警内容
            StackSort = RowStack();
            lbl_alert_content = new Entry { WidthRequest = 220, PlaceholderColor = Color.LightGray, FontSize = 14, HorizontalOptions = LayoutOptions.EndAndExpand, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            StackSort.Children.Add(CaptionLabel("报警内容"));
            StackSort.Children.Add(lbl_alert_content);

            //开启联动
            stackDeviceModel = RowStack();
            sw_liandong = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, IsToggled = false, ThumbColor = thumbColor, OnColor = green, Scale = switchScale };
            sw_liandong.Toggled += Swdiandong_Toggled;
            stackDeviceModel.Children.Add(CaptionLabel("开启联动"));
            stackDeviceModel.Children.Add(sw_liandong);

            //联动设备
            stack_param = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 150 }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = 80 } }
            };
            entry_ld1 = SelectEntry("选择设备");
            entry_ld1.Focused += EntryLd1_Focused;
            entry_ld2 = SelectEntry("选择数据点");
            entry_ld2.Focused += EntryLd1_Focused;
            stack_param.Children.Add(CaptionLabel("联动设备"), 0, 0);
            stack_param.Children.Add(entry_ld1, 1, 0);
            stack_param.Children.Add(DashLabel(), 2, 0);
            stack_param.Children.Add(entry_ld2, 3, 0);
            ldparam_line = Separator();

            //联动操作
            stack_type = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 80 }, new ColumnDefinition { Width = 80 } }
            };
            lbl_liandong_kz = new Label { Text = "关", FontSize = 14, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End };
            sw_liandong_value = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, ThumbColor = thumbColor, OnColor = green, Scale = switchScale };
            sw_liandong_value.Toggled += Sw_liandong_KZ;
            sw_liandong_value.SetBinding(Switch.IsToggledProperty, "Used");
            stack_type.Children.Add(CaptionLabel("联动操作"), 0, 0);
            stack_type.Children.Add(lbl_liandong_kz, 1, 0);
            stack_type.Children.Add(sw_liandong_value, 2, 0);

            var mainStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Children =
                {
                    nameStack,
                    new StackLayout { HeightRequest = 8, Padding = new Thickness(-8, 0, 0, 0), BackgroundColor = lineColor },
                    triggerGrid,
                    Separator(),
                    stack_condition,
                    Separator(),
                    valueGrid,
                    openLine,
                    openStack,
                    Separator(),
                    alarmTypeStack,
                    Separator(),
                    StackSort,
                    Separator(),
                    stackDeviceModel,
                    Separator(),
                    stack_param,
                    ldparam_line,
                    stack_type
                }
            };

            var scrollView = new ScrollView { BackgroundColor = lineColor, Content = mainStack };

            //遮罩层
            bgStack = new StackLayout { BackgroundColor = Color.FromHex("#AA000000"), IsVisible = false };
            var bgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            bgTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(bgTap);

            groupView = new BoxView { BackgroundColor = Color.White, IsVisible = false, CornerRadius = 10 };

            //设备列表
            dev_listview = new ListView { Margin = new Thickness(0, 10, 0, 0), IsVisible = true, BackgroundColor = Color.White, RowHeight = 60 };
            dev_listview.ItemSelected += ListView_ItemSelected;
            dev_listview.ItemTemplate = new DataTemplate(new DeviceItemTemplate { root = this }.LoadDataTemplate);
            groupStack = ListPopup("请选择设备", dev_listview);

            //数据点列表
            point_listview = new ListView { Margin = new Thickness(0, 10, 0, 0), IsVisible = true, BackgroundColor = Color.White, RowHeight = 50 };
            point_listview.ItemSelected += PointListView_ItemSelected;
            point_listview.ItemTemplate = new DataTemplate(new PointItemTemplate { root = this }.LoadDataTemplate);
            pointStack = ListPopup("请选择数据点", point_listview);

            //条件列表
            condition_listview = new ListView { Margin = new Thickness(0, 10, 0, 0), IsVisible = true, BackgroundColor = Color.White, RowHeight = 50 };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            condition_listview.ItemTemplate = new DataTemplate(new ConditionItemTemplate { root = this }.LoadDataTemplate);
            conditionStack = ListPopup("请选择条件", condition_listview);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(scrollView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupStack, new Rectangle(0.5, 0.5, 0.7, 0.7), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(pointStack, new Rectangle(0.5, 0.5, 0.7, 0.7), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7), AbsoluteLayoutFlags.All);

            Content = rootLayout;

            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            void RegisterName(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }
            RegisterName("btnSave", btnSave);
            RegisterName("lbl_entryName", lbl_entryName);
            RegisterName("one_entry_ld1", one_entry_ld1);
            RegisterName("one_entry_ld2", one_entry_ld2);
            RegisterName("stack_condition", stack_condition);
            RegisterName("lbl_condition", lbl_condition);
            RegisterName("entry_a", entry_a);
            RegisterName("entry_b", entry_b);
            RegisterName("check_alert", check_alert);
            RegisterName("lbl_alert", lbl_alert);
            RegisterName("check_open", check_open);
            RegisterName("lbl_open", lbl_open);
            RegisterName("check_app", check_app);
            RegisterName("check_mesg", check_mesg);
            RegisterName("check_email", check_email);
            RegisterName("StackSort", StackSort);
            RegisterName("lbl_alert_content", lbl_alert_content);
            RegisterName("stackDeviceModel", stackDeviceModel);
            RegisterName("sw_liandong", sw_liandong);
            RegisterName("stack_param", stack_param);
            RegisterName("entry_ld1", entry_ld1);
            RegisterName("entry_ld2", entry_ld2);
            RegisterName("ldparam_line", ldparam_line);
            RegisterName("stack_type", stack_type);
            RegisterName("lbl_liandong_kz", lbl_liandong_kz);
            RegisterName("sw_liandong_value", sw_liandong_value);
            RegisterName("bgStack", bgStack);
            RegisterName("groupView", groupView);
            RegisterName("groupStack", groupStack);
            RegisterName("dev_listview", dev_listview);
            RegisterName("pointStack", pointStack);
            RegisterName("point_listview", point_listview);
            RegisterName("conditionStack", conditionStack);
            RegisterName("condition_listview", condition_listview);
        }

        /// <summary>
        /// Builds each device row as two stacked labels: Name over ComCode.
        /// </summary>
        private sealed class DeviceItemTemplate
        {
            internal AddTriggerPage root;

            internal object LoadDataTemplate()
            {
                // No row definitions are declared; adding children at rows 0 and 1 makes the Grid
                // create both rows.
                var grid = new Grid { Padding = new Thickness(10, 0, 10, 0), RowSpacing = 0 };
                var name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
                name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(name, 0, 0);
                var comCode = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };
                comCode.SetBinding(Label.TextProperty, "ComCode");
                grid.Children.Add(comCode, 0, 1);
                // DataTemplate calls this once per cell, so each row gets fresh views bound to its
                // own item.
                return new ViewCell { View = grid };
            }
        }

        /// <summary>
        /// Builds each data point row with Name on the left and Value pushed to the right edge.
        /// </summary>
        private sealed class PointItemTemplate
        {
            internal AddTriggerPage root;

            internal object LoadDataTemplate()
            {
                var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0, 10, 0) };
                var name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
                name.SetBinding(Label.TextProperty, "Name");
                stack.Children.Add(name);
                var value = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand };
                value.SetBinding(Label.TextProperty, "Value");
                stack.Children.Add(value);
                return new ViewCell { View = stack };
            }
        }

        /// <summary>
        /// Builds each condition row as a single centered label bound to Name.
        /// </summary>
        private sealed class ConditionItemTemplate
        {
            internal AddTriggerPage root;

            internal object LoadDataTemplate()
            {
                var name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
                name.SetBinding(Label.TextProperty, "Name");
                return new ViewCell { View = name };
            }
        }
    }
}
