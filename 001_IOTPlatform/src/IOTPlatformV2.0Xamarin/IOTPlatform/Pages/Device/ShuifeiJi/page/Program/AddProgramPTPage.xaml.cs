/*
 * Builds a page for editing one program entry's time settings. The constructor binds a new
 * AddProgramPTViewModels and starts AddControlEditContent without awaiting it. It also subscribes
 * to a MessagingCenter message keyed by DataOneChild.Time that opens the time page.
 * AddControlEditContent refreshes TimeList first, then hides the progress indicator and fills
 * EditWeek and TimeContent from the program info. GetDataReturn takes popup results as a
 * semicolon-separated start and end and rewrites TimeContent, while the two template builders
 * create list rows for time spans and names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IOTPlatform.Models;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        public AddProgramPTPage()
        {
            InitializeComponent();

            BindingContext = new AddProgramPTViewModels();
            this.Title = DataOne.FanganName + DataOne.DeviceName;

            // The returned task is discarded, so the constructor finishes and the page can appear
            // before the time list refresh completes.
            _ = AddControlEditContent(DataOneChild);
            // A cycle program not yet marked as cyclic is switched on here: the time-type choice
            // is hidden, the switch is shown as on, and IsCyle is set so this branch does not run
            // again for the same object.
            if (DataOneChild.PC == Models.Enum.ControlProgramType.Cycle && !DataOneChild.IsCyle)
            {
                TimeTypeLayout.IsVisible = false;
                TimeSwitch.IsToggled = true;
                DataOneChild.IsCyle = true;
            }

            // The message name is the program's Time value, so only senders using that same key
            // open the time page for this instance.
            MessagingCenter.Subscribe<AddProgramPTPage>(this, DataOneChild.Time, (sender) =>
            {
                //加载时间轴段界面
                OpenTimePageFunc();
            });
        }

        /// <summary>
        /// 加载气泡编辑窗口
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private async Task AddControlEditContent(ProgramInfo info)
        {
            //接收返回时间段
            await QueryRefeshTimeListFunc();

            // Runs only after the list refresh completes, so the progress indicator stays visible
            // until data is ready.
            this.progressDevice.IsVisible = false;
            //编辑周
            EditWeek = info.WEEK;
            //时间显示
            TimeContent = info.StrTimespan;
            
            //时间段显示
            if (TimeList != null)
            {
                // The add-section prompt shows only when the list is empty; a null list leaves its
                // visibility unchanged.
                if (TimeList.Count <= 0)
                {
                    AddTimeSection.IsVisible = true;
                }
                else
                {
                    AddTimeSection.IsVisible = false;
                }
            }

        }

        /// <summary>
        /// 返回已经保存的传递数据
        /// </summary>
        public void GetDataReturn(PopData data)
        {
            // A null payload means nothing was returned, so TimeContent keeps its current value.
            if (data.Data == null)
            {
                return;
            }
            // At least two parts are needed; for Data "A;B", TimeContent becomes parsed A, then
            // "～", then parsed B, each formatted by DateTime's default ToString.
            string[] dataArr = data.Data.Split(';');
            this.TimeContent = DateTime.Parse(dataArr[0]) + "～" + DateTime.Parse(dataArr[1]);
        }

        /// <summary>
        /// 时间段列表项模板
        /// </summary>
        private DataTemplate CreateTimeSpanTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(4),
                    BackgroundColor = Color.White,
                    HeightRequest = 30,
                    ColumnSpacing = 0
                };
                // The two star columns split the row 2:1, giving the time label two-thirds of the
                // width and the delete mark one-third.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                //时间段显示
                var timeLabel = new Label
                {
                    BackgroundColor = Color.Green,
                    FontSize = 16,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Items shown by this template need a StrTimespan property for the label text.
                timeLabel.SetBinding(Label.TextProperty, "StrTimespan");
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                //删除时间段
                var deleteLabel = new Label
                {
                    Text = "X",
                    FontSize = 18,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(deleteLabel, 1);
                var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Each row the template creates gets its own recognizer, but all of them share the
                // DeleteTime_Tapped handler.
                deleteTap.Tapped += DeleteTime_Tapped;
                deleteLabel.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(deleteLabel);

                return grid;
            });
        }

        /// <summary>
        /// 名称列表项模板
        /// </summary>
        private DataTemplate CreateNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                // Wrapping the label in a ViewCell makes this template fit ListView rows whose
                // items expose a Name property.
                return new ViewCell { View = nameLabel };
            });
        }
    }
}
