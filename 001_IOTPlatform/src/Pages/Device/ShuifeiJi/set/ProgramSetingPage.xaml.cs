/*
 * Builds the program list for a device page and handles taps on each program's status area.
 * CreateProgramCell creates one ViewCell per program, with CreateInfoRow supplying the detail
 * rows. Every binding in the cell reads from the ProGramDto set as the cell's BindingContext. A
 * tap on the status area runs CheckBoxView_Tapped. That handler checks the device status and the
 * shared startControls object, records the program as a ShortCutEntity, and then pushes
 * Detail_Shortcut_New using either Init or LockInit.
 */
using System;
using IOTPlatform.Model;
using IOTPlatform.Common;
using IOTPlatform.Pages.Device.ShuifeiJi.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.page.Program;
using IOTPlatform.Pages.Device.ShuifeiJi.page.time;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Services;
using IOTPlatform.Controls.Toast;
using IOTPlatform.ViewModels;
using IOTPlatform.Pages.Device.ShuifeiJi.page;
using IOTPlatform.Controls.Popup;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {

        public void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            // When the status text equals the offline string, the handler shows an alert and stops
            // before reading the tapped item.
            if (DeviceStatusBarService.StrStatus == "已离线")
            {
                AlertView.ShowAlert(this, "设备已离线");
                return;
            }
            // The sender is the status StackLayout, which inherits the cell's BindingContext. A
            // null sender gives null and nothing happens; a BindingContext that is not a
            // ProGramDto makes the cast throw.
            var context = (ProGramDto)((BindableObject)sender)?.BindingContext;
            if (context != null)
            {
                // startControls.checkActivateCheck decides whether this node may proceed. A false
                // result ends the tap with no further action.
                if (!startControls.checkActivateCheck(context.IotNodeId))
                {
                    return;
                };
                // The handler acts only when TriggerModel and BStatus form one of two pairs: 1
                // with false, or 0 with true. For example, TriggerModel 1 with BStatus true does
                // nothing.
                if ((context.TriggerModel == 1 && context.BStatus == false) ||
                    (context.TriggerModel == 0 && context.BStatus == true))
                {
                    // The program is stored with startControls before any navigation.
                    // DesignationType is 1 when SKATime.skaTime returns exactly "120时制" for this
                    // TimingModel, and 2 otherwise.
                    startControls.SetCheckActivateData(new ShortCutEntity
                    {
                        NodeId = (int)context.IotNodeId,
                        TriggerModel = (int)context.TriggerModel,
                        TimingModel = (int)context.TimingModel,
                        Name = context.Name,
                        Index = context.Index,
                        DesignationType = (SKATime.skaTime((int)context.TimingModel) != "120时制") ? 2 : 1,
                    });
                    // A zero duration goes to AddGuide2 and skips the start pages. That means
                    // TimingModel 1 with RemainingSeconds 0, or TimingModel 2 with both
                    // WorkSeconds and RestSeconds at 0. TimingModel 2 with WorkSeconds 30 and
                    // RestSeconds 0 is not caught here.
                    if (((int)context.TimingModel == 1 && context.RemainingSeconds == 0) || ((int)context.TimingModel == 2 && (context.WorkSeconds == 0 && context.RestSeconds == 0)))
                    {
                        AddGuide2();
                        return;
                    }
                    // TriggerModel 1 with any TimingModel other than 1 uses the LockInit path.
                    // Every other case reaching here uses Init. For example, TriggerModel 0 with
                    // TimingModel 2 goes to AddGotoStart.
                    if ((int)context.TriggerModel == 1 && (int)context.TimingModel != 1)
                    {
                        AddGotoStart2();
                    }
                    else
                    {
                        AddGotoStart();
                    }
                }
            }
        }

        private async void AddGotoStart()
        {
            Detail_Shortcut_New item = new Detail_Shortcut_New();
            // The StopIot=false parameter is appended to Service.DetailPoint. The page's nodeId is
            // converted to int for the detail page.
            item.Init(Service.DetailPoint + "&StopIot=false", 1, Convert.ToInt32(this.nodeId));
            await Navigation.PushAsync(item);
        }

        private async void AddGuide2()
        {
            Detail_Shortcut_New item = new Detail_Shortcut_New();
            // The choice between LockInit and Init depends on
            // startControls.shortcutModelData.TriggerModel, not on the tapped context.
            if (startControls.shortcutModelData.TriggerModel == 1) {
                item.LockInit(Service.DetailPoint + "&StopIot=false", 1, Convert.ToInt32(this.nodeId));
            }
            else {
                item.Init(Service.DetailPoint + "&StopIot=false", 1, Convert.ToInt32(this.nodeId));
            }
            await Navigation.PushAsync(item);
        }

        private async void AddGotoStart2()
        {
            Detail_Shortcut_New timePage = new Detail_Shortcut_New();
            // Does the same as AddGuide2 when the stored TriggerModel is 1: LockInit with the same
            // URL and node id.
            timePage.LockInit(Service.DetailPoint + "&StopIot=false", 1, Convert.ToInt32(this.nodeId));
            await Navigation.PushAsync(timePage);
        }

        private ViewCell CreateProgramCell()
        {
            var cell = new ViewCell();
            // The grid has two equal star columns and two fixed rows: a 50-unit header and a
            // 160-unit detail area.
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White,
                RowSpacing = 0,
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(160) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = 14,
                TextColor = Color.Black,
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel, 0, 0);

            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0),
            };
            // The tap is attached to the whole status layout, so tapping either the checkbox or
            // its label runs CheckBoxView_Tapped.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += CheckBoxView_Tapped;
            statusLayout.GestureRecognizers.Add(tap);

            // The checkbox is disabled, so the user cannot toggle it. Its checked state and color
            // come only from the BStatus and StatusColor bindings.
            var checkBox = new CheckBox
            {
                StyleId = "check_box",
                IsEnabled = false,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
            };
            checkBox.SetBinding(CheckBox.ColorProperty, "StatusColor");
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "BStatus");
            statusLayout.Children.Add(checkBox);

            var openLabel = new Label
            {
                StyleId = "lbl_open",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            openLabel.SetBinding(Label.TextProperty, "StrExecStatus");
            openLabel.SetBinding(Label.TextColorProperty, "StatusColor");
            statusLayout.Children.Add(openLabel);
            grid.Children.Add(statusLayout, 1, 0);

            var foldLayout = new StackLayout
            {
                StyleId = "slFold",
                Spacing = 0,
            };
            foldLayout.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.FromHex("#EAEBEB"),
            });
            foldLayout.Children.Add(CreateInfoRow("启动条件", "StrTriggerModel"));
            foldLayout.Children.Add(CreateInfoRow("最大开阀数", "MaxV"));
            foldLayout.Children.Add(CreateInfoRow("时间模式", "StrTimingModel"));
            foldLayout.Children.Add(CreateInfoRow("程序状态", "AllExecStatus"));
            // The arguments are left, right, top and bottom. With 0, 2, 1, 2 the fold layout spans
            // both columns in the second row.
            grid.Children.Add(foldLayout, 0, 2, 1, 2);

            // Each cell gets its own name scope. That lets a name lookup within a cell find its
            // checkbox, status label and fold layout under the same strings used as their StyleId.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            nameScope.RegisterName("check_box", checkBox);
            nameScope.RegisterName("lbl_open", openLabel);
            nameScope.RegisterName("slFold", foldLayout);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Returns one 40-unit row. The title is fixed text on the left, and the right-aligned
        /// value is bound to bindingPath on the row's inherited BindingContext.
        /// </summary>
        private StackLayout CreateInfoRow(string title, string bindingPath)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 40,
            };
            row.Children.Add(new Label
            {
                Text = title,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
            });
            var valueLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            valueLabel.SetBinding(Label.TextProperty, bindingPath);
            row.Children.Add(valueLabel);
            return row;
        }
    }
    
}
