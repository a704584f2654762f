/*
 * A list cell that lets the user pick one of two options for the bound device, or neither, and
 * keeps the shared TimingPoints list in CommonCache in step. Tapping an option layout or ticking
 * the checkbox sets m_index and the indicator images; UpdateBindingModel then replaces, appends or
 * removes the device's entry. Every handler shares m_index, and it must be set before
 * UpdateBindingModel runs, because that method reads it.
 */
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Timing.cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoWaysViewCell : ViewCell
    {
        /// <summary>
        /// Selected option: 0 or 1, or -1 when the cell is unticked.
        /// </summary>
        int m_index = 0;
        public TwoWaysViewCell()
        {
            InitializeComponent();
        }


        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            StackLayout stackLayout = sender as StackLayout;
            if (stackLayout != null)
            {
                // The box is ticked before the index is chosen. If ticking runs the
                // checked-changed handler, which defaults to 0, the assignment below still decides
                // the final index.
                cell_check.IsChecked = true;
                // A layout that matches neither option leaves m_index at its previous value.
                if (stackLayout.Id == zero_layout.Id)
                {
                    m_index = 0;
                }
                else if (stackLayout.Id == one_layout.Id)
                {
                    m_index = 1;
                }
                UpdateCheckBoxIndex(true, m_index);
                UpdateBindingModel();
            }
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            Console.WriteLine(e);
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                if (checkBox.IsChecked)
                {
                    // Ticking the box directly always selects option 0.
                    m_index = 0;
                    UpdateCheckBoxIndex(true, m_index);
                    UpdateBindingModel();
                }
                else
                {
                    UpdateCheckBoxIndex(false, -1);
                    UpdateBindingModel();
                }
            }
        }

        /*
         * 当fuxuanIndex为0时为左开
         * 当fuxuanIndex为1时为右开
         */
        private void UpdateCheckBoxIndex(bool bValue, int fuxuanIndex)
        {
            // When bValue is true and the index is neither 0 nor 1, the images are left unchanged.
            if (bValue)
            {
                cell_check.IsChecked = true;
                //左开
                if (fuxuanIndex == 0)
                {
                    zero_checkBox.Source = "fuxuan1";
                    one_checkBox.Source = "fuxuan0";
                }
                //右开
                else if (fuxuanIndex == 1)
                {
                    zero_checkBox.Source = "fuxuan0";
                    one_checkBox.Source = "fuxuan1";
                }
            }
            else
            {
                cell_check.IsChecked = false;
                zero_checkBox.Source = "fuxuan0";
                one_checkBox.Source = "fuxuan0";
                // Resetting to -1 makes UpdateBindingModel remove the device's entry.
                m_index = -1;
            }

        }

        /// <summary>
        /// 更新CommonCache的中绑定的实体
        /// </summary>
        private void UpdateBindingModel()
        {
            // The binding context is expected to be a DeviceListItemModel, because its Id is read
            // below.
            DeviceListItemModel deviceListItemModel = this.BindingContext as DeviceListItemModel;
            List<DeviceListItemModel> modelList = CommonCache.GetInstance().TimingPoints;
            // The entry is built before the index check, so it is built even when it will only be
            // removed.
            DeviceListItemModel temModel = AddTimingDevicePage.AddTimingInfo(deviceListItemModel, m_index);
            if (m_index < 0)
            {
                modelList.RemoveAll(m => m.Id == deviceListItemModel.Id);
                return;
            }
            if (modelList.Count == 0)
            {
                modelList.Add(temModel);
            }
            else
            {
                // Example: for [A(1), B(2)] and device 1, A is removed and the new entry appended,
                // giving [B, new]; the last pass finds the new entry and swaps it for itself, so
                // an updated entry ends up last. For device 3, the entry is appended at the last
                // index.
                for (int i = 0; i < modelList.Count; i++)
                {
                    DeviceListItemModel model = modelList[i];
                    int id = model.Id;
                    //存在就更新
                    if (id == deviceListItemModel.Id)
                    {
                        modelList.Remove(model);
                        modelList.Add(temModel);//会替换前面对象
                    }
                    //不存在就添加
                    else if ((i == (modelList.Count - 1)) && (id != deviceListItemModel.Id))
                    {
                        modelList.Add(temModel);
                    }
                }
            }
            CommonCache.GetInstance().TimingPoints = modelList;
        }

    }
}
