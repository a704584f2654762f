/*
 * Renders one device group as a list cell with a foldable header and a nested list of its child
 * groups. A binding change redraws the cell from the group's fold flag. Tapping the header
 * rebuilds the shared group list from GroupPage.FirstGroupList and sends it through
 * MessagingCenter so the parent page can reload its ListView. Tapping a child pushes a DevicesPage
 * for that child.
 */
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupListPage1 : ViewCell
    {
        public GroupListPage1()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                DevGroup group = BindingContext as DevGroup;
                ViewCellRefresh(group);
            }

        }

        /// <summary>
        /// 刷新ViewCell父级显示的内容
        /// </summary>
        /// <param name="group"></param>
        private void ViewCellRefresh(DevGroup group)
        {
            // IsFold true means expanded: the nested list is filled and the up arrow is shown.
            if (group.IsFold)
            {
                // Each child row gets 40 units, so three children give a height of 120.
                detail_listView.HeightRequest = 40 * group.Children.Count;
                detail_listView.ItemsSource = group.Children;
                arrow_img.Source = "arrows_up.png";
            }
            else
            {
                arrow_img.Source = "arrows.png";
            }
        }


        /// <summary>
        /// 父级Group分组 点击事件
        /// </summary>
        private void Folder_Clicked_Tapped(object sender, EventArgs e)
        {
            //获取父级Viewcell的BindingContext
            var group = this.BindingContext as DevGroup;
            List<DevGroup> newList = new List<DevGroup>();
            foreach (DevGroup item in GroupPage.FirstGroupList)
            {
                // Groups are matched by Name, so every group sharing the tapped name gets the same
                // new state, and all others are collapsed.
                if (item.Name != group.Name)
                {
                    item.IsFold = false;
                }
                else
                {
                    // The new state is the opposite of whether sl_Fold is currently visible.
                    item.IsFold = !sl_Fold.IsVisible;
                }
                newList.Add(item);
            }
            //使用消息中心 让父级UI界面更新ListView的ItemsSource，达到菜单时候展开的效果
            MessagingCenter.Send<GroupListPage1, List<DevGroup>>(this, "Message_UpdateListView", newList);
        }

        /// <summary>
        /// 菜单项Item 点击事件
        /// </summary>
        private void Detail_Clicked_Tapped(object sender, EventArgs e)
        {
            var item = sender as StackLayout;
            if (item != null)
            {
                DevGroup group = item.BindingContext as DevGroup;
                if (group != null)
                {
                    try
                    {
                        // GroupPage is reached four Parent levels up. A different layout gives
                        // null and nothing happens. A null Parent on the way throws, which the
                        // catch turns into a short alert.
                        GroupPage page = (this.Parent.Parent.Parent.Parent as GroupPage);
                        if (page != null)
                        {
                            //弹出菜单项对应的Page页面
                            page.Navigation.PushAsync(new DevicesPage(group));
                        }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("页面跳转失败！");
                    }
                }
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            TapGestureRecognizer tg = sender as TapGestureRecognizer;
            // The alert appears only when the recognizer has no binding context. Otherwise the
            // handler does nothing.
            if (tg != null && tg.BindingContext == null)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("选取信息无效！");
                return;
            }
        }

        private void GroupName_Tapped(object sender, EventArgs e)
        {

        }
    }
}
