/*
 * Builds the whole add-linkage page in code: a title bar with back and save buttons, and a
 * scrolling form for name, trigger condition, device, trigger values, alarm channels and the list
 * of linked control points. Several pickers are stacked on top of the form inside one
 * AbsoluteLayout: a dimming background, a white box, a device list, a point checklist with confirm
 * and cancel, and a condition list. They all start hidden, so the wired-up handlers decide which
 * one shows. Save starts disabled, the A/B value entries start hidden, and only the APP alarm box
 * starts checked. Each named control is then registered in the page's name scope.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    /// <summary>
    /// 添加控制器
    /// </summary>
    public partial class AddOneMorePage : ContentPage
    {
        /// <summary>
        /// Controls kept as fields so that event handlers can later toggle visibility, read input
        /// and fill item sources.
        /// </summary>
        private Button btnSave;
        private Entry lbl_entryName;
        private StackLayout stack_condition;
        private Label lbl_condition;
        private IOTPlatform.Views.PlaceholderEntry device_entry_ld1;
        private IOTPlatform.Views.CustomEntry entry_a;
        private IOTPlatform.Views.CustomEntry entry_b;
        private CheckBox check_app;
        private CheckBox check_mesg;
        private CheckBox check_email;
        private ListView lvwPoint;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout groupStack;
        private ListView dev_listview;
        private StackLayout pointStack;
        private ListView more_point_listview;
        private StackLayout stack_btn;
        private Button Entry_Confirm;
        private Button Entry_Cancel;
        private StackLayout conditionStack;
        private ListView condition_listview;


        /// <summary>
        /// Children of rootLayout are added in order: form, mask, box, then pickers. Later children
        /// draw on top, so each picker overlays the mask, which in turn covers the form.
        /// </summary>
        private void InitializeComponent()
        {
            Color lineColor = Color.FromHex("EAEBEB");
            Color greenColor = Color.FromHex("32AC38");
            Color blueColor = Color.FromHex("3897F0");
            double checkScale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.2 : 1;

            //标题栏
            Grid titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                RowDefinitions = { new RowDefinition { Height = 44 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };
            StackLayout backStack = new StackLayout();
            TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack, 0, 0);
            titleGrid.Children.Add(new Label
            {
                Text = "添加联动控制",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);
            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = greenColor,
                BackgroundColor = Color.White,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);
            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            AbsoluteLayout rootLayout = new AbsoluteLayout();

            //联动设置
            ScrollView scrollView = new ScrollView { BackgroundColor = lineColor };
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            StackLayout mainStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            StackLayout nameStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            nameStack.Children.Add(new Label { Text = "名称", VerticalOptions = LayoutOptions.Center, TextColor = Color.Black });
            lbl_entryName = new Entry
            {
                FontSize = 14,
                Placeholder = "输入名称",
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 220,
                PlaceholderColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black
            };
            nameStack.Children.Add(lbl_entryName);
            mainStack.Children.Add(nameStack);
            mainStack.Children.Add(new StackLayout { HeightRequest = 8, Padding = new Thickness(-8, 0, 0, 0), BackgroundColor = lineColor });

            stack_condition = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            TapGestureRecognizer conditionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            conditionTap.Tapped += CondtionTapGestureRecognizer_Tapped;
            stack_condition.GestureRecognizers.Add(conditionTap);
            stack_condition.Children.Add(new Label { Text = "触发条件", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center });
            lbl_condition = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            stack_condition.Children.Add(lbl_condition);
            mainStack.Children.Add(stack_condition);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            Grid deviceGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            deviceGrid.Children.Add(new Label { Text = "触发设备", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center }, 0, 0);
            device_entry_ld1 = new IOTPlatform.Views.PlaceholderEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Placeholder = "选择设备",
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            device_entry_ld1.Focused += Device_Focused;
            deviceGrid.Children.Add(device_entry_ld1, 1, 0);
            mainStack.Children.Add(deviceGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            Grid valueGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 80 },
                    new ColumnDefinition { Width = 80 }
                }
            };
            valueGrid.Children.Add(new Label { Text = "触发值", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center }, 0, 0);
            entry_a = new IOTPlatform.Views.CustomEntry
            {
                IsVisible = false,
                Placeholder = "A",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            valueGrid.Children.Add(entry_a, 1, 0);
            entry_b = new IOTPlatform.Views.CustomEntry
            {
                IsVisible = false,
                Placeholder = "B",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            valueGrid.Children.Add(entry_b, 2, 0);
            mainStack.Children.Add(valueGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            //报警方式
            StackLayout alarmStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            alarmStack.Children.Add(new Label { Text = "报警方式", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center });

            StackLayout appStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0)
            };
            check_app = new CheckBox { IsChecked = true, Scale = checkScale, Color = greenColor };
            check_app.CheckedChanged += CheckAlm_CheckedChanged;
            appStack.Children.Add(check_app);
            appStack.Children.Add(new Label
            {
                Text = "APP",
                FontSize = 14,
                TextColor = greenColor,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            alarmStack.Children.Add(appStack);

            StackLayout mesgStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0)
            };
            check_mesg = new CheckBox { Scale = checkScale, Color = greenColor };
            check_mesg.CheckedChanged += CheckAlm_CheckedChanged;
            mesgStack.Children.Add(check_mesg);
            mesgStack.Children.Add(new Label
            {
                Text = "短信",
                FontSize = 14,
                TextColor = greenColor,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            alarmStack.Children.Add(mesgStack);

            StackLayout emailStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0)
            };
            check_email = new CheckBox { Scale = checkScale, Color = greenColor };
            check_email.CheckedChanged += CheckAlm_CheckedChanged;
            emailStack.Children.Add(check_email);
            emailStack.Children.Add(new Label
            {
                Text = "邮件",
                FontSize = 14,
                TextColor = greenColor,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            alarmStack.Children.Add(emailStack);
            mainStack.Children.Add(alarmStack);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            //联动设备
            Grid pointHeadGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            pointHeadGrid.Children.Add(new Label
            {
                Text = "联动设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);
            ImageButton addPointButton = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "Increase.png",
                Scale = 0.9,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            addPointButton.Clicked += AddPoint_Click;
            pointHeadGrid.Children.Add(addPointButton, 2, 0);
            pointHeadGrid.Children.Add(new Label { Text = "设备", TextColor = Color.Black, VerticalOptions = LayoutOptions.Center }, 0, 1);
            pointHeadGrid.Children.Add(new Label
            {
                Text = "控制点",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeadGrid.Children.Add(new Label
            {
                Text = "操作",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            mainStack.Children.Add(pointHeadGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            lvwPoint = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                ItemTemplate = new DataTemplate(LoadPointTemplate)
            };
            mainStack.Children.Add(lvwPoint);
            scrollView.Content = mainStack;
            rootLayout.Children.Add(scrollView);

            //遮罩
            bgStack = new StackLayout { BackgroundColor = Color.FromHex("AA000000"), IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView { BackgroundColor = Color.White, IsVisible = false, CornerRadius = 10 };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            //设备选择
            groupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);
            StackLayout groupContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            StackLayout groupHead = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            Grid groupHeadGrid = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions = { new RowDefinition { Height = 32 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };
            groupHeadGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择设备",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            groupHead.Children.Add(groupHeadGrid);
            groupHead.Children.Add(new StackLayout { Margin = new Thickness(5, 0, 5, 0), HeightRequest = 1, BackgroundColor = lineColor });
            groupContent.Children.Add(groupHead);
            dev_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60,
                ItemTemplate = new DataTemplate(LoadDeviceTemplate)
            };
            dev_listview.ItemSelected += ListView_ItemSelected;
            groupContent.Children.Add(dev_listview);
            groupStack.Children.Add(groupContent);
            rootLayout.Children.Add(groupStack);

            //控制点选择
            pointStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(pointStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(pointStack, AbsoluteLayoutFlags.All);
            StackLayout pointContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadMorePointTemplate)
            };
            pointContent.Children.Add(more_point_listview);
            stack_btn = new StackLayout { Margin = new Thickness(5, 0, 5, 0), IsVisible = false };
            Grid buttonGrid = new Grid
            {
                Padding = new Thickness(2),
                RowDefinitions = { new RowDefinition { Height = 40 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = blueColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = blueColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);
            stack_btn.Children.Add(buttonGrid);
            pointContent.Children.Add(stack_btn);
            pointStack.Children.Add(pointContent);
            rootLayout.Children.Add(pointStack);

            //条件选择
            conditionStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);
            StackLayout conditionContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            StackLayout conditionHead = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            Grid conditionHeadGrid = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions = { new RowDefinition { Height = 32 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };
            conditionHeadGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择条件",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            conditionHead.Children.Add(conditionHeadGrid);
            conditionHead.Children.Add(new StackLayout { Margin = new Thickness(5, 0, 5, 0), HeightRequest = 1, BackgroundColor = lineColor });
            conditionContent.Children.Add(conditionHead);
            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(LoadConditionTemplate)
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            conditionContent.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionContent);
            rootLayout.Children.Add(conditionStack);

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
            RegisterName("stack_condition", stack_condition);
            RegisterName("lbl_condition", lbl_condition);
            RegisterName("device_entry_ld1", device_entry_ld1);
            RegisterName("entry_a", entry_a);
            RegisterName("entry_b", entry_b);
            RegisterName("check_app", check_app);
            RegisterName("check_mesg", check_mesg);
            RegisterName("check_email", check_email);
            RegisterName("lvwPoint", lvwPoint);
            RegisterName("bgStack", bgStack);
            RegisterName("groupView", groupView);
            RegisterName("groupStack", groupStack);
            RegisterName("dev_listview", dev_listview);
            RegisterName("pointStack", pointStack);
            RegisterName("more_point_listview", more_point_listview);
            RegisterName("stack_btn", stack_btn);
            RegisterName("Entry_Confirm", Entry_Confirm);
            RegisterName("Entry_Cancel", Entry_Cancel);
            RegisterName("conditionStack", conditionStack);
            RegisterName("condition_listview", condition_listview);
        }

        /// <summary>
        /// Each row of the condition picker is a single centred label bound to Name.
        /// </summary>
        private ViewCell LoadConditionTemplate()
        {
            Label name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            return new ViewCell { View = name };
        }

        private ViewCell LoadDeviceTemplate()
        {
            // The grid has no explicit definitions, so placing children at (0,0), (0,1) and (1,1)
            // makes it grow to two rows and two columns. Name sits above DeviceName, with
            // DeviceComCode beside DeviceName.
            Grid grid = new Grid { Padding = new Thickness(10, 0, 10, 0), RowSpacing = 0 };
            Label name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(name, 0, 0);
            Label device = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };
            device.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(device, 0, 1);
            Label comCode = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center };
            comCode.SetBinding(Label.TextProperty, "DeviceComCode");
            grid.Children.Add(comCode, 1, 1);
            return new ViewCell { View = grid };
        }

        private ViewCell LoadMorePointTemplate()
        {
            // more_point_listview uses SelectionMode None, so points are picked through this
            // checkbox rather than by row selection.
            Grid grid = new Grid { Padding = new Thickness(10, 0, 10, 0), ColumnSpacing = 5 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            CheckBox check = new CheckBox { Color = Color.FromHex("32AC38"), VerticalOptions = LayoutOptions.Center };
            // One handler serves the checkbox in every generated row.
            check.CheckedChanged += Point_CheckBox_CheckedChanged;
            grid.Children.Add(check, 0, 0);
            Label device = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            device.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(device, 1, 0);
            Label name = new Label { FontSize = 14, TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(name, 1, 1);
            return new ViewCell { View = grid };
        }

        private ViewCell LoadPointTemplate()
        {
            // The columns are Star, Star and 50, the same as pointHeadGrid. This keeps each row
            // lined up under the device, control point and action headers.
            Grid grid = new Grid { Padding = new Thickness(10, 0, 10, 0), ColumnSpacing = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            Label device = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            device.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(device, 0, 0);
            Label name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(name, 1, 0);
            ImageButton remove = new ImageButton { Source = "jianhao.png", HeightRequest = 25, BackgroundColor = new Color(0, 0, 0, 0), VerticalOptions = LayoutOptions.Center };
            // Each row gets its own remove button, and all of them share one Clicked handler.
            remove.Clicked += RemovePoin_Tapped;
            grid.Children.Add(remove, 2, 0);
            return new ViewCell { View = grid };
        }
    }
}
