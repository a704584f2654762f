/*
 * Extends ListView with paged loading, where two paths both set Footer. When the last item of an
 * IList source appears, a loading footer shows. After 500 ms on the main thread the footer is
 * cleared, the item is remembered and LoadMoreCommand runs; if the count is unchanged, the no-data
 * footer follows. Separately, setting LoadStatus switches between the three footer layouts built
 * once in the constructor.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace IOTPlatform.Views
{
    public class LoadMoreListView : ListView
    {
        public static readonly BindableProperty LoadMoreCommandProperty =
           BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(LoadMoreListView), null);

        public static readonly BindableProperty LoadStatusProperty =
         BindableProperty.Create(nameof(LoadStatus), typeof(LoadMoreStatus), typeof(LoadMoreListView), LoadMoreStatus.StatusDefault, propertyChanged: OnLoadStatusChanged);

        /// <summary>
        /// Item count captured when a load starts, compared after the command runs to detect that
        /// nothing was added.
        /// </summary>
        private int totleCount = 0;
        /// <summary>
        /// The item that triggered the previous load, used to stop the same item from triggering
        /// another.
        /// </summary>
        private Object LastItem;

        /// <summary>
        /// ListView takes its caching strategy only through the base constructor, so RecycleElement
        /// is passed there.
        /// </summary>
        public LoadMoreListView() : base(ListViewCachingStrategy.RecycleElement)
        {
            // An iOS-specific setting; other platforms ignore it.
            iOSSpecific.ListView.SetSeparatorStyle(this, iOSSpecific.SeparatorStyle.FullWidth);
            LoadingContent = CreateFooter("加载中...", true);
            LoadMoreContent = CreateFooter("上拉加载更多", false);
            NoDataContent = CreateFooter("已加载全部数据", false);
            ItemAppearing += LoadMoreListView_ItemAppearing;
        }

        private void LoadMoreListView_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            var items = this.ItemsSource as IList;
            if (items == null)
            {
                return;
            }

            if (e.Item == items[0])
            {
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null) && this.LastItem != e.Item)
                {
                    totleCount = items.Count;
                    this.Footer = LoadingContent;
                    Task.Delay(500).ContinueWith(t =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Footer = null;
                            LastItem = e.Item;
                            LoadMoreCommand.Execute(null);

                        });
                    });
                }
                if (items.Count < 10)
                {
                    this.Footer = NoDataContent;
                }
            }
        }

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        void LoadMoreListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // A null source, or one that is not an IList, never triggers loading.
            var items = this.ItemsSource as IList;
            if (items != null && e.Item == items[items.Count - 1])
            {

                // Requires a bound command that CanExecute allows and a last item different from
                // the one behind the previous load. So scrolling the same final row back into view
                // does nothing.
                if (LoadMoreCommand != null && LoadMoreCommand.CanExecute(null) && this.LastItem != e.Item)
                {
                    totleCount = items.Count;
                    this.Footer = LoadingContent;
                    // The continuation runs on a thread-pool thread, so the Footer change and the
                    // command are sent back to the main thread.
                    Task.Delay(500).ContinueWith(t =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Footer = null;
                            LastItem = e.Item;
                            LoadMoreCommand.Execute(null);
                            // Checked right after Execute returns, so only items the command added
                            // synchronously change the count; if none were added, the no-data
                            // footer appears.
                            if (totleCount == items.Count)
                            {
                                this.Footer = NoDataContent;
                            }
                        });
                    });
                }
                // Runs at once, before the delayed callback. With 15 items the footer goes from
                // Loading straight to NoData, is cleared 500 ms later, and returns to NoData if
                // the command added nothing.
                if (items.Count < 20)
                {
                    this.Footer = NoDataContent;
                }
            }
        }

        //The inner content of footer please use StackLayout
        private StackLayout CreateFooterContent(string content, bool indicator = false)
        {
            //Create a Layout to hold the content
            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            //if need a indicator
            if (indicator)
            {
                //The ActivityIndicator used to show a Loading
                try
                {
                    contentLayout.Children.Add(new ActivityIndicator
                    {
                        WidthRequest = 20,
                        HeightRequest = 20,
                        IsRunning = true,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    });
                }
                catch (Exception)
                {
                }
            }

            // Added after the optional indicator, so the spinner sits left of the text.
            contentLayout.Children.Add(new Label
            {
                Text = content,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.DimGray,
            });


            return contentLayout;

        }

        private StackLayout CreateFooter(string content, Boolean hasIndicator)
        {
            // Wraps the centred content in an outer horizontal layout of the same 50 height.
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
            };

            var subLayout = CreateFooterContent(content, hasIndicator);

            layout.Children.Add(subLayout);

            return layout;
        }

        private static void OnLoadStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Fires only when the value changes, so leaving LoadStatus at its StatusDefault
            // default never calls NotifyLoadStatus.
            var loadMoreListView = (LoadMoreListView)bindable;
            loadMoreListView.NotifyLoadStatus((LoadMoreStatus)newValue);
        }

        public void NotifyLoadStatus(LoadMoreStatus loadStatus)
        {
            // Maps each status to one of the shared footer instances; StatusDefault and any other
            // value remove the footer.
            switch (loadStatus)
            {
                case LoadMoreStatus.StatusDefault:
                    this.Footer = null;
                    break;

                case LoadMoreStatus.StatusLoading:
                    this.Footer = LoadingContent;
                    break;

                case LoadMoreStatus.StatusHasData:
                    this.Footer = LoadMoreContent;
                    break;

                case LoadMoreStatus.StatusNoData:
                    this.Footer = NoDataContent;
                    break;

                default:
                    this.Footer = null;
                    break;

            }

        }

        public LoadMoreStatus LoadStatus
        {
            get => (LoadMoreStatus)GetValue(LoadStatusProperty);
            set { SetValue(LoadStatusProperty, value); }
        }

        /// <summary>
        /// Built once in the constructor and reused; both the scroll path and the status path
        /// assign these same instances.
        /// </summary>
        private readonly StackLayout LoadingContent;
        private readonly StackLayout LoadMoreContent;
        private readonly StackLayout NoDataContent;

    }


}
