/*
 * Handles taps and swipes on the map page's overlay panels: picking or leaving a device group, and
 * switching between the land simple popup, the land detail popup, the device-type popup and the
 * group panel. The Show* methods all toggle the same views (bgStack, stack_addland and the
 * popups), so showing one panel hides the add-land stack and some or all of the other popups, and
 * hiding it brings stack_addland back. Group taps close the group panel and clear the device-type
 * selection before LandsMap redraws the lands for the chosen group.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using IOTPlatform.Api.Models;
namespace IOTPlatform.Pages
{
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// 设备组名被按下
        /// </summary>
        private void GroupName_Tapped(object sender, EventArgs e)
		{
			// A sender that is not a Label, or a label whose binding context is not a DevGroup, is
			// ignored.
			var label = sender as Label;
			if (label != null)
			{
				var grp = label.BindingContext as DevGroup;
				if (grp != null)
				{
					// The group panel is closed and device-type flags are cleared before the lands
					// of grp are drawn.
					SetCurrentGroup(grp);
                    ShowDeviceGroupType(false);
                    ResetDeviceTypeSel();
                    LandsMap(grp, true);
				}
			}
		}

		private void ParentGroup_Tapped(object sender, EventArgs e)
		{
			// Redraws the lands of the group that is already current without changing it; does
			// nothing until a group has been set.
			if(m_current !=null)
			{
				ShowDeviceGroupType(false);
                ResetDeviceTypeSel();
                LandsMap(m_current, true);
			}
		}

		/// <summary>
		/// 返回上级菜单
		/// </summary>
		private void IbtnGroupBack_Click(object sender, EventArgs e)
		{
			// A root group has no parent, so going back stops there; the list then shows the new
			// current group's children.
			if (m_current != null && !m_current.IsRoot)
			{
				SetCurrentGroup(m_current.Parent);
				this.GroupListView.ItemsSource = m_current.Children;
			}
		}
        private void SwipeGestureRecognizer_Swiped_up(object sender, SwipedEventArgs e)
        {
            ShowLandDetailView(true);
		}
		private void SwipeGestureRecognizer_Swiped_down(object sender, SwipedEventArgs e)
		{
			ShowLandSimpleView(true);
        }

        private void Del_ImageButton_Clicked(object sender, EventArgs e)
        {
            ShowLandSimpleView(false);
        }

		private void SlBackground_Tapped(object sender, EventArgs e)
		{
			ShowLandSimpleView(false);
		}

		private void ShowLandSimpleView(bool show)
		{
			if (show)
			{
				// With no current land, the popup keeps whatever binding context it had before.
				if(m_currentLand != null)
				{
					land_pop_simple.BindingContext = m_currentLand;
                }
				land_pop_simple.IsVisible = true;
                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
			}
			else
			{
                // Closing the simple view also hides groupStack and groupView, while
                // ShowLandDetailView(false) leaves groupView as it is.
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                land_pop_simple.IsVisible = false;
                stack_addland.IsVisible = true;
			}
			// Runs in both branches, so the detail and device-type popups are always closed here.
			land_pop_detail.IsVisible = false;
            stack_devtype.IsVisible = false;
            dev_pop_devtype.IsVisible = false;
		}

        private void ShowLandDetailView(bool show)
        {
            if (show)
            {
                if (m_currentLand != null)
                {
					land_pop_detail.BindingContext = m_currentLand;
                }
                land_pop_detail.IsVisible = true;
                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
				land_pop_detail.IsVisible = false;
                stack_addland.IsVisible = true;
            }
            land_pop_simple.IsVisible = false;
            stack_devtype.IsVisible = false;
            dev_pop_devtype.IsVisible = false;
        }

        private void ShowDeviceTypeView(bool show)
        {
            if (show)
            {
                stack_devtype.IsVisible = true;
                dev_pop_devtype.IsVisible = true;
                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                stack_devtype.IsVisible = false;
                dev_pop_devtype.IsVisible = false;
                bgStack.IsVisible = false;
                stack_addland.IsVisible = true;
            }
            land_pop_simple.IsVisible = false;
            land_pop_detail.IsVisible = false;
        }

        private void ShowDeviceGroupType(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                // Only the group panel, background and add-land stack change; the land and
                // device-type popups keep their state.
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                stack_addland.IsVisible = true;
            }
        }

        private void ResetDeviceTypeSel()
        {
            // Every entry's bShow flag ends up false, so no device type stays selected.
            var tmpList = m_DeviceImageInfoDict.Values.OrderBy(item => item.Id).ToList();
            foreach (var item in tmpList)
            {
                if(item.bShow)
                {
                    item.bShow = false;
                }
            }
        }
    }
}
