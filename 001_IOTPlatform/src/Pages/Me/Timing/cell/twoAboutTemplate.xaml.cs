/*
 * Shows one device as a list cell in which the user picks one of six monitoring-point options, or
 * none, for a timing setup, and records that choice in the shared cache list of timing devices.
 * When the cell appears it loads the device's points from the API so that a chosen index can be
 * matched to a point name. Taps on the six option layouts and changes to the cell's check box both
 * go through UpdateCheckBoxIndex, which redraws the option images and sets m_index.
 * UpdateBindingModel then writes that index into CommonCache's TimingPoints.
 * m_isLoadCheckBoxMethod keeps check-box events caused by code from running the handler a second
 * time.
 */
using System;
using System.Collections.Generic;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Me.Timing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Model;
using Iiot.Api;
using Iiot.Api.Models;
using System.Threading.Tasks;

namespace IOTPlatform.Pages.Me.Timing.cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoAboutTemplate : ViewCell
    {
        /// <summary>
        /// Static, so every TwoAboutTemplate cell shares this one value; -1 means no option is
        /// chosen, and 0 to 5 match the six option layouts.
        /// </summary>
        static int m_index = 0;//记录变电点的时候选择的监测点

        DeviceListItemModel m_deviceModel = null;//绑定的model

        /// <summary>
        /// Set to false by UpdateCheckBoxIndex just before it changes cell_check in code, so the
        /// CheckedChanged event that follows is skipped once.
        /// </summary>
        bool m_isLoadCheckBoxMethod = true;//是否加载checkBox响应方法

        /// <summary>
        /// Filled by PointInit in the order the API returns the points, so an option index is used
        /// directly as a position in this list.
        /// </summary>
        List<IotPoint> m_allPoints = new List<IotPoint>();//存储所有的监测点
        public TwoAboutTemplate()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The bound model supplies the device Id, and later the Id that UpdateBindingModel
            // matches against cached entries.
            m_deviceModel = BindingContext as DeviceListItemModel;
            if (m_deviceModel != null)
            {
                await PointInit(m_deviceModel.Id);
            }
        }

        /// <summary>
        /// Appends the points only when Status is 0 and Result is non-null; any exception from the
        /// request is caught and ignored, leaving m_allPoints unchanged.
        /// </summary>
        async Task PointInit(int devId)
        {
            try
            {
                ArrayResult<IotPoint> model = await ApiClient.GetInstance().GetDevicePointsAsync(devId);
                if (model.Status == 0)
                {
                    if (model.Result != null)
                    {
                        m_allPoints.AddRange(model.Result);
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Maps the tapped layout to an option index from 0 to 5. If the sender matches none of
        /// them, m_index keeps its previous shared value.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)//监测点点击
        {
            StackLayout layout = sender as StackLayout;
            if (layout != null)
            {
                if (layout.Id == zero_layout.Id)
                {
                    m_index = 0;
                }
                else if (layout.Id == one_layout.Id)
                {
                    m_index = 1;
                }
                else if (layout.Id == two_layout.Id)
                {
                    m_index = 2;
                }
                else if (layout.Id == Twozero_layout.Id)
                {
                    m_index = 3;
                }
                else if (layout.Id == Twoone_layout.Id)
                {
                    m_index = 4;
                }
                else if (layout.Id == Twotwo_layout.Id)
                {
                    m_index = 5;
                }

                // Passing true also ticks cell_check, so choosing an option always marks the
                // device as selected.
                UpdateCheckBoxIndex(true, m_index);
                UpdateBindingModel();
            }
        }

        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // A skipped event resets the flag, so only the one event caused by code is ignored.
            if (!m_isLoadCheckBoxMethod)
            {
                m_isLoadCheckBoxMethod = true;
                return;
            }
            CheckBox check = sender as CheckBox;
            if (check != null)
            {
                if (check.IsChecked)
                {
                    // Ticking the box by hand always selects the first option; unticking clears
                    // the choice to -1.
                    m_index = 0;
                    UpdateCheckBoxIndex(true, m_index);
                }
                else
                {
                    m_index = -1;
                    UpdateCheckBoxIndex(false, m_index);
                }
                UpdateBindingModel();
            }
        }

        /// <summary>
        /// 更新选中项
        /// </summary>
        void UpdateCheckBoxIndex(bool bValue, int fuxuanIndex)
        {
            // If cell_check already has the target value, no CheckedChanged event will fire, so
            // the flag stays true. If the value is about to change, the flag becomes false and the
            // next event is ignored.
            m_isLoadCheckBoxMethod = cell_check.IsChecked == bValue;
            if (bValue)
            {
                cell_check.IsChecked = true;
                // Exactly one image is set to "fuxuan1", the chosen option, and the other five are
                // set to "fuxuan0".
                switch (fuxuanIndex)
                {
                    case 0:
                        {
                            zero_checkBox.Source = "fuxuan1";
                            one_checkBox.Source = "fuxuan0";
                            two_checkBox.Source = "fuxuan0";
                            Twozero_checkBox.Source = "fuxuan0";
                            Twoone_checkBox.Source = "fuxuan0";
                            Twotwo_checkBox.Source = "fuxuan0";
                            m_index = 0;
                        }
                        break;
                    case 1:
                        {
                            zero_checkBox.Source = "fuxuan0";
                            one_checkBox.Source = "fuxuan1";
                            two_checkBox.Source = "fuxuan0";
                            Twozero_checkBox.Source = "fuxuan0";
                            Twoone_checkBox.Source = "fuxuan0";
                            Twotwo_checkBox.Source = "fuxuan0";
                            m_index = 1;
                        }
                        break;
                    case 2:
                        {
                            zero_checkBox.Source = "fuxuan0";
                            one_checkBox.Source = "fuxuan0";
                            two_checkBox.Source = "fuxuan1";
                            Twozero_checkBox.Source = "fuxuan0";
                            Twoone_checkBox.Source = "fuxuan0";
                            Twotwo_checkBox.Source = "fuxuan0";
                            m_index = 2;
                        }
                        break;
                    case 3:
                        {
                            zero_checkBox.Source = "fuxuan0";
                            one_checkBox.Source = "fuxuan0";
                            two_checkBox.Source = "fuxuan0";
                            Twozero_checkBox.Source = "fuxuan1";
                            Twoone_checkBox.Source = "fuxuan0";
                            Twotwo_checkBox.Source = "fuxuan0";
                            m_index = 3;
                        }
                        break;
                    case 4:
                        {
                            zero_checkBox.Source = "fuxuan0";
                            one_checkBox.Source = "fuxuan0";
                            two_checkBox.Source = "fuxuan0";
                            Twozero_checkBox.Source = "fuxuan0";
                            Twoone_checkBox.Source = "fuxuan1";
                            Twotwo_checkBox.Source = "fuxuan0";
                            m_index = 4;
                        }
                        break;
                    case 5:
                        {
                            zero_checkBox.Source = "fuxuan0";
                            one_checkBox.Source = "fuxuan0";
                            two_checkBox.Source = "fuxuan0";
                            Twozero_checkBox.Source = "fuxuan0";
                            Twoone_checkBox.Source = "fuxuan0";
                            Twotwo_checkBox.Source = "fuxuan1";
                            m_index = 5;
                        }
                        break;
                    // An index outside 0 to 5 leaves the images and m_index as they were, but
                    // cell_check has already been ticked.
                    default:
                        break;
                }

            }
            else
            {
                cell_check.IsChecked = false;
                zero_checkBox.Source = "fuxuan0";
                one_checkBox.Source = "fuxuan0";
                two_checkBox.Source = "fuxuan0";
                Twozero_checkBox.Source = "fuxuan0";
                Twoone_checkBox.Source = "fuxuan0";
                Twotwo_checkBox.Source = "fuxuan0";
                m_index = -1;
            }
        }

        /// <summary>
        /// Keeps at most one cached entry per device Id by adding, replacing or removing this
        /// device's timing model in the shared TimingPoints list.
        /// </summary>
        void UpdateBindingModel()
        {
            DeviceListItemModel model = BindingContext as DeviceListItemModel;
            List<DeviceListItemModel> list = CommonCache.GetInstance().TimingPoints;
            DeviceListItemModel timingModel = AddTimingDevicePage.AddTimingInfo(model, m_index);
            // The point name is copied only when the index falls inside the loaded points. For -1,
            // or before PointInit finishes, PointName is left as AddTimingInfo set it.
            if (m_index >= 0 && m_index < m_allPoints.Count)
            {
                var point = m_allPoints[m_index];
                if (point != null)
                {
                    timingModel.PointName = point.Name;
                }
            }
            // On an empty list the model is added whatever m_index is, including -1.
            if (list.Count == 0)
            {
                list.Add(timingModel);
            }
            else
            {
                // The loop walks a copy because entries are removed from and added to the live
                // list inside it.
                List<DeviceListItemModel> tmpArr = new List<DeviceListItemModel>();
                tmpArr.AddRange(list);
                bool isFound = false;
                for (int i = 0; i < tmpArr.Count; i++)
                {
                    DeviceListItemModel tmpModel = tmpArr[i];
                    int tmpId = tmpModel.Id;
                    if (tmpId == model.Id)
                    {
                        // A matching Id with no option chosen removes this device's entry and
                        // stops the loop.
                        if (m_index < 0)//证明变电点取消了
                        {
                            list.Remove(tmpModel);
                            break;
                        }
                        else
                        {
                            // The replacement is added at the end of the list, not at the old
                            // position, and isFound stops a second add later in the loop.
                            list.Remove(tmpModel);
                            list.Add(timingModel);
                            isFound = true;
                        }

                    }
                    else
                    {
                        // Adds the model once the last index of the live list is reached without a
                        // match. Example: cached Ids [1, 2] and device Id 3 give no match at i=0;
                        // at i=1 the index equals list.Count - 1, so the result is [1, 2, 3].
                        // Cached Ids [1, 2], device Id 1 and index 2 replace entry 1 at i=0,
                        // giving [2, 1].
                        if (!isFound && i == list.Count - 1 && tmpId != model.Id)
                        {
                            list.Add(timingModel);
                        }
                    }
                }
            }
            // Assigns the same list object back to TimingPoints, so the cache and this list now
            // refer to the same instance.
            CommonCache.GetInstance().TimingPoints = list;
        }
    }
}
