/*
 * Shows one device row with three mutually exclusive options (indexes 0 to 2) and a master check
 * box, and records the choice in the shared CommonCache.TimingPoints list. When the cell appears
 * it loads the device's points from the API. Tapping an option row or toggling the check box
 * updates the option images and the selected index, then UpdateBindingModel adds, replaces or
 * removes this device's entry in the cache. The selected index is static, so all instances of this
 * cell share one selection.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Timing.cell
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ThreeWaysViewCell : ViewCell
  {
    /// <summary>
    /// Static, so it is shared by every cell; -1 means nothing is selected.
    /// </summary>
    private static int m_index = 0;
    private DeviceListItemModel m_deviceModel;
    /// <summary>
    /// Filled by PointInit; UpdateBindingModel uses the selected index to pick a point name from
    /// it.
    /// </summary>
    private List<IotPoint> m_allPoints = new List<IotPoint>();

    public ThreeWaysViewCell() => this.InitializeComponent();

    protected override async void OnAppearing()
    {
      base.OnAppearing();
      // Points are only loaded when the binding context is a DeviceListItemModel.
      this.m_deviceModel = this.BindingContext as DeviceListItemModel;
      if (this.m_deviceModel != null)
      {
        await this.PointInit(this.m_deviceModel.Id);
      }
    }

    private async Task PointInit(int devId)
    {
      try
      {
        // Cleared first so repeated appearances don't pile up points; if the call throws or
        // returns a nonzero status, the list stays empty.
        this.m_allPoints.Clear();
        ArrayResult<IotPoint> devicePointsAsync = await ApiClient.GetInstance().GetDevicePointsAsync(devId);
        if (devicePointsAsync.Status == 0)
        {
          IotPoint[] result = devicePointsAsync.Result;
          if (result != null)
            this.m_allPoints.AddRange((IEnumerable<IotPoint>) result);
        }
      }
      catch
      {
      }
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
      // A StackLayout that matches none of the three rows keeps the previous index, which is then
      // applied again.
      if (!(sender is StackLayout stackLayout))
        return;
      if (stackLayout.Id == this.zero_layout.Id)
        ThreeWaysViewCell.m_index = 0;
      else if (stackLayout.Id == this.one_layout.Id)
        ThreeWaysViewCell.m_index = 1;
      else if (stackLayout.Id == this.two_layout.Id)
        ThreeWaysViewCell.m_index = 2;
      this.UpdateCheckBoxIndex(true, ThreeWaysViewCell.m_index);
      this.UpdateBindingModel();
    }

    private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
      Console.WriteLine((object) e);
      if (!(sender is CheckBox checkBox))
        return;
      // Checking selects option 0; unchecking sets index -1, which UpdateBindingModel treats as
      // removal.
      if (checkBox.IsChecked)
        this.UpdateCheckBoxIndex(true, 0);
      else
        this.UpdateCheckBoxIndex(false, -1);
      this.UpdateBindingModel();
    }

    private void UpdateCheckBoxIndex(bool bValue, int fuxuanIndex)
    {
      if (bValue)
      {
        this.cell_check.IsChecked = true;
        // An index outside 0 to 2 checks the box but leaves the images and index unchanged.
        switch (fuxuanIndex)
        {
          case 0:
            ThreeWaysViewCell.m_index = 0;
            // The image "fuxuan1" marks the chosen option and "fuxuan0" marks the others.
            this.zero_checkBox.Source = (ImageSource) "fuxuan1";
            this.one_checkBox.Source = (ImageSource) "fuxuan0";
            this.two_checkBox.Source = (ImageSource) "fuxuan0";
            break;
          case 1:
            ThreeWaysViewCell.m_index = 1;
            this.zero_checkBox.Source = (ImageSource) "fuxuan0";
            this.one_checkBox.Source = (ImageSource) "fuxuan1";
            this.two_checkBox.Source = (ImageSource) "fuxuan0";
            break;
          case 2:
            ThreeWaysViewCell.m_index = 2;
            this.zero_checkBox.Source = (ImageSource) "fuxuan0";
            this.one_checkBox.Source = (ImageSource) "fuxuan0";
            this.two_checkBox.Source = (ImageSource) "fuxuan1";
            break;
        }
      }
      else
      {
        this.cell_check.IsChecked = false;
        this.zero_checkBox.Source = (ImageSource) "fuxuan0";
        this.one_checkBox.Source = (ImageSource) "fuxuan0";
        this.two_checkBox.Source = (ImageSource) "fuxuan0";
        ThreeWaysViewCell.m_index = -1;
      }
    }

    private void UpdateBindingModel()
    {
      DeviceListItemModel bindingContext = this.BindingContext as DeviceListItemModel;
      List<DeviceListItemModel> timingPoints = CommonCache.GetInstance().TimingPoints;
      // With no selection, this device's model is dropped from the cache.
      if (ThreeWaysViewCell.m_index < 0)
      {
        timingPoints.Remove(bindingContext);
        return;
      }
      else
      {
        DeviceListItemModel timingInfo = AddTimingDevicePage.AddTimingInfo(bindingContext, ThreeWaysViewCell.m_index);
        // The point name is only copied when the index is within the loaded points; for example,
        // index 2 with two points leaves PointName unset.
        if (ThreeWaysViewCell.m_index >= 0 && ThreeWaysViewCell.m_index < this.m_allPoints.Count)
        {
          IotPoint allPoint = this.m_allPoints[ThreeWaysViewCell.m_index];
          if (allPoint != null)
            timingInfo.PointName = allPoint.Name;
        }
        if (timingPoints.Count == 0)
        {
          timingPoints.Add(timingInfo);
        }
        else
        {
          // An entry with the same Id is replaced, and the new entry moves to the end. Otherwise
          // it is appended when the last element is reached. For example, with Ids [3,5], device 7
          // gives [3,5,7] and device 3 gives [5,3].
          for (int index = 0; index < timingPoints.Count; ++index)
          {
            DeviceListItemModel m_item = timingPoints[index];
            int num = m_item.Id;
            int id = bindingContext.Id;
            if (num == id)
            {
              timingPoints.Remove(m_item);
              timingPoints.Add(timingInfo);
              break;
            }
            if (index == timingPoints.Count - 1 && num != id)
              timingPoints.Add(timingInfo);
          }
        }
      }
      // Stores the updated list back in the shared cache.
      CommonCache.GetInstance().TimingPoints = timingPoints;
    }
  }
}
