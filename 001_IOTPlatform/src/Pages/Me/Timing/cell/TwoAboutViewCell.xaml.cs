/*
 * A list cell that lets the user pick one or both of two points on the bound device and queues
 * each pick for a later bulk save. When the cell appears it fetches the device's points from the
 * API into m_allPoints. Taps and checkbox changes set the shared index, then UpdateBindingModel
 * records a PostPoints entry on the bound model and adds that model to CommonCache's TimingPoints
 * list. Unticking a checkbox removes the matching entry. Other code reads the last chosen index
 * through GetSelectIndex.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Iiot.Timing.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api.Models;

namespace IOTPlatform.Pages.Me.Timing.cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoAboutViewCell : ViewCell
    {
        /// <summary>
        /// Static, so every instance of this cell shares one index and GetSelectIndex returns
        /// whatever the last cell set. 0 and 1 match the zero and one layouts and checkboxes, and
        /// -1 means nothing is selected.
        /// </summary>
        static int m_index = 0;
        IOTPlatform.Model.DeviceListItemModel m_deviceModel = null;
        /// <summary>
        /// PointInit appends to this list without clearing it, and UpdateBindingModel reads it by
        /// the selected index.
        /// </summary>
        List<IotPoint> m_allPoints = new List<IotPoint>();

        public TwoAboutViewCell()
        {
            InitializeComponent();
            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            m_deviceModel = this.BindingContext as IOTPlatform.Model.DeviceListItemModel;
            if (m_deviceModel != null)
            {
                // Points are loaded only when the binding context is a DeviceListItemModel.
                await PointInit(m_deviceModel.Id);
            }
        }

        async Task PointInit(int devId)
        {
            try
            {
                // A status of 0 counts as success. Any other status, a null array or an exception
                // leaves m_allPoints as it was, because the empty catch swallows every error.
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(devId);
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {
                        m_allPoints.AddRange(points);
                    }
                }
                
            }
            catch
            {

            }

        }
        public static int GetSelectIndex()
        {
            return m_index;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Layouts are matched by their element Id. A StackLayout other than the two known ones
            // still ticks cell_check but keeps the previous index.
            var layout = sender as StackLayout;
            if(layout != null)
            {
                this.cell_check.IsChecked = true;
                if(layout.Id == this.zero_layout.Id)
                {
                    m_index = 0;
                }
                else if(layout.Id == this.one_layout.Id)
                {
                    m_index = 1;
                }

                // With true this only ticks cell_check. The branch that clears the boxes and sets
                // -1 runs only when false is passed.
                UpdateCheckBoxIndex(true, m_index);
                UpdateBindingModel();
            }
        }

        void UpdateCheckBoxIndex(bool bValue,int fuxuanIndex)
        {
            if(bValue)
            {
                cell_check.IsChecked = true;
            }
            else
            {
                cell_check.IsChecked = false;
                this.zero_checkBox.IsChecked = false;
                this.one_checkBox.IsChecked = false;
                m_index = -1;
            }
        }

        void UpdateBindingModel()
        {
            // -1 means nothing is selected, so the method returns before the model or the cache is
            // touched.
            if (m_index < 0)
            {
                return;
            }
            var checkBindModel = this.BindingContext as IOTPlatform.Model.DeviceListItemModel;
            List<DeviceListItemModel> tmModel = CommonCache.GetInstance().TimingPoints;

            bool bIsContained = tmModel.Contains(checkBindModel);

            // The name is copied only if the points have loaded far enough. For example, with one
            // point loaded, index 1 leaves PointName unchanged but Address 1 is still recorded.
            if (m_index >= 0 && m_index < m_allPoints.Count)
            {
                var data = m_allPoints[m_index];
                if (data != null)
                {
                    checkBindModel.PointName = data.Name;
                }
            }
            // 把需要保存的点先放置进去，后面整体保存
            PostPoints point = new PostPoints()
            {
                DeviceId = checkBindModel.Id,
                Address = m_index,
            };

            if (checkBindModel.CheckPoints == null)
            {
                checkBindModel.CheckPoints = new List<PostPoints>();
            }

            // Address holds the index, so each index gets at most one entry and repeated taps add
            // nothing.
            if (!checkBindModel.CheckPoints.Exists(p => p.Address == point.Address))
            {
                checkBindModel.CheckPoints.Add(point);
            }


            // The model goes into the shared cache list once, and the list is then assigned back
            // to the cache.
            if (!bIsContained)
            {
                tmModel.Add(checkBindModel);
            }

            CommonCache.GetInstance().TimingPoints = tmModel;
        }

       

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The index is set before the branch, so unticking also changes the shared index.
            // Breaking right after Remove stops the foreach from going on over the changed list.
            m_index = 0;
            if(this.zero_checkBox.IsChecked == true)
            {
                UpdateBindingModel();
            }
            else
            {
                var checkBindModel = this.BindingContext as IOTPlatform.Model.DeviceListItemModel;
                var checkPoints = checkBindModel.CheckPoints;
                if(checkPoints != null)
                {
                    foreach (var point in checkPoints)
                    {
                        if(point.Address == m_index)
                        {
                            checkPoints.Remove(point);
                            break;
                        }
                    }
                }
            }
        }

        private void CheckBoxTwo_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Same as the zero-box handler, but for index 1 and one_checkBox.
            m_index = 1;
            if (this.one_checkBox.IsChecked == true)
            {
                UpdateBindingModel();
            }
            else
            {
                var checkBindModel = this.BindingContext as IOTPlatform.Model.DeviceListItemModel;
                var checkPoints = checkBindModel.CheckPoints;
                if (checkPoints != null)
                {
                    foreach (var point in checkPoints)
                    {
                        if (point.Address == m_index)
                        {
                            checkPoints.Remove(point);
                            break;
                        }
                    }
                }
            }
        }
    }
}
