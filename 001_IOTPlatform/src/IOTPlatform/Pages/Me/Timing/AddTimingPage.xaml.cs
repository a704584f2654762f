/*
 * Creates a timing plan from a name, a start and end date, an interval in days and a list of time
 * spans, and submits it through ApiClient when the user taps the next button. The time spans live
 * in the shared OperationList singleton list, which is re-bound to lvwDevices on every OnAppearing
 * so the list is current when the user comes back from pushed pages. The constructor starts
 * loading devices into m_dataList, which the overlay list shows when tapped. On a successful
 * submit the cached timing points are cleared and the page pops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using Iiot.Timing.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Me.Timing;
using IOTPlatform.Utils;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AddTimingPage : ContentPage
  {
    private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();
    private readonly List<PointDataModel> m_typeList = new List<PointDataModel>();
    private readonly List<OperationSpan> m_currentOperList = new List<OperationSpan>();
    /// <summary>
    /// This is the singleton's own list, not a copy, so removals made here are visible to any other
    /// code that reads OperationList.GetInstance().AllAddOperation.
    /// </summary>
    private readonly List<OperationSpan> listOpertion = OperationList.GetInstance().AllAddOperation;
    private bool m_bStartClick;
    private TimeSpan dpStartTime;
    private TimeSpan dpEndTime;
    /// <summary>
    /// Acts as a load-once flag: 0 means devices have not been requested yet, and 1 is written
    /// right after the request starts.
    /// </summary>
    private readonly int m_dataLoad;
    /// <summary>
    /// Holds the last non-null text of the interval entry, or "0" when the new text is null.
    /// </summary>
    private string m_interval = string.Empty;

    public AddTimingPage()
    {
      InitializeComponent();
      lbl_pointsName.TextChanged += EdtValue_TextChanged;
      dpEndDate.Date = DateTime.Now.AddDays(1);
      m_dataList.Clear();
      m_typeList.Clear();
      // GetDeviceGroupData is started but not awaited, so the constructor returns before the
      // device list is filled.
      if (Thread.VolatileRead(ref m_dataLoad) == 0)
      {
        GetDeviceGroupData();
        Thread.VolatileWrite(ref m_dataLoad, 1);
      }
    }

    /// <summary>
    /// Re-enables the save button and whitens its background the first time the name text changes
    /// while the button is disabled.
    /// </summary>
    private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (!btnSave.IsEnabled)
      {
        btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
        btnSave.IsEnabled = true;
      }
    }


    protected override void OnAppearing()
    {
      // Empties a different singleton list (PointList) each time the page appears, separate from
      // the operation list shown here.
      PointList.GetInstance().AllAddOperation.Clear();
      if ((this.lbl_pointsName.Text == null) || (this.lbl_pointsName.Text.Length == 0))
      {
        this.lbl_pointsName.Focus();
      }
      UpdateOperation();
    }

    /// <summary>
    /// ItemsSource is set to null first so the ListView reloads the same list instance, and each
    /// row is sized at 50 units.
    /// </summary>
    void UpdateOperation() 
    {
      if (listOpertion != null)
      {
        lvwDevices.ItemsSource = null;
        lvwDevices.ItemsSource = listOpertion;
        lvwDevices.HeightRequest = listOpertion.Count * 50;
      }
    }
    public async Task GetDeviceGroupData()
    {
      try
      {
        // Status 0 means success, -2 means an expired token, and any other value shows the server
        // message.
        var result = await ApiClient.GetInstance().GetDevicesStatusAsync("typeId!=0");
        if (result.Status == 0)
        {
          if (result.Result != null)
          {
            m_dataList.Clear();
            foreach (var data in result.Result)
            {
              // A time that fails to parse becomes a fixed placeholder string, and a null or empty
              // image becomes string.Empty.
              m_dataList.Add(new DeviceListItemModel
              {
                Id = data.Id,
                ComCode = data.ComCode,
                Name = data.Name,
                DeviceType = data.DeviceType,
                LastDate = DateTime.TryParse(data.Time, out var date)
                  ? date.ToString("yyyy-MM-dd HH:mm:ss")
                  : "1975-01-01 00:00:00",
                IsOnline = !data.OffAlm,
                VideoId = data.VideoId,
                IsVisible = true,
                DevImage = string.IsNullOrEmpty(data.Image)
                  ? string.Empty
                  : data.Image
              });
            }

            return;
          }
        }
        else if (result.Status == -2)
        {
          // An expired token sends the user back to the root page logged out.
          await ResultTokenInvalid();
          return;
        }
        else
        {
          DependencyService.Get<IMessage>().ShortAlert(result.Msg);
        }
      }
      catch (Exception)
      {
        // Any exception, including a failure inside the loop, is reported as a network problem.
        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
      }

    }

    private void IbtnBack_Click(object sender, EventArgs e)
    {
      Navigation.PopAsync();
    }

    /// <summary>
    /// The checks run in order: name, date order, interval parse, interval versus date span,
    /// interval range, then a non-empty span list. The first check that fails shows an alert and
    /// stops.
    /// </summary>
    private async void BtnNext_Clicked(object sender, EventArgs e)
    {
      try
      {
        if(string.IsNullOrEmpty(lbl_pointsName.Text))
        {
          DependencyService.Get<IMessage>().ShortAlert("名称不能为空");
          return;
        }

        // Only the date parts are compared, so equal days pass.
        if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
        {
          DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
          return;
        }

        var data1 = entry_model.Text;
        var dayNum = 0;
        if (!string.IsNullOrEmpty(data1) && BitUtils.IsVoildInt(data1))
        {
          dayNum = Convert.ToInt32(data1);
        }
        else 
        {
          DependencyService.Get<IMessage>().ShortAlert("请输入有效间隔天数正整数");
          return;
        }
        //开始日期与结束日期作比较
        var NewStartDate = dpStartDate.Date;
        var NewEndDate = dpEndDate.Date;
        // Whole days between the picked dates; for example a start on the 1st and an end on the
        // 6th gives 5, so an interval of 6 is rejected here.
        var len = (NewEndDate - NewStartDate).Days;
        if (dayNum > len)
        {
          DependencyService.Get<IMessage>().ShortAlert("添加失败，间隔时间无效");
          return;
        }

        // Rejects values above 15, so together with the previous check the interval must stay
        // within both the date span and 0 to 15.
        if (dayNum > 15 || dayNum<0)
        {
          DependencyService.Get<IMessage>().ShortAlert("间隔天数范围0~15,包含区间边界值");
          return;
        }

        //编辑时间，取两个时间累加的值作为结束时间
        var newList = new List<OperationSpan>();
        if (listOpertion !=null && listOpertion.Count > 0) 
        {
          foreach (var operation in listOpertion) 
          {
              // Each span's CloseTime is treated as a duration added to OpenTime, for example
              // "08:00:00" plus "02:30:00" gives "10:30:00". A sum past 24 hours prints with a day
              // part, such as "1.02:00:00".
              var newOperation = new OperationSpan { OpenTime = operation.OpenTime, CloseTime = operation.CloseTime };
              TimeSpan d1 = TimeSpan.Parse(operation.OpenTime);
              d1 = d1.Add(TimeSpan.Parse(operation.CloseTime));
              newOperation.CloseTime = d1.ToString();
              newList.Add(newOperation);
            }
        }
        else
        {
          DependencyService.Get<IMessage>().ShortAlert("请选择时间段");
          return;
        }

        // Both dates are sent as yyyy-MM-dd strings, and the converted spans go as an array.
        var result = await ApiClient.GetInstance().AddTimingPlansAsync(
          lbl_pointsName.Text,
          dpStartDate.Date.ToString("yyyy-MM-dd"),
          dpEndDate.Date.ToString("yyyy-MM-dd"),
          dayNum,
          newList.ToArray());
        if (result.Status == 0)
        {
          // Clearing the cached timing points means the next page to read them must fetch fresh
          // data.
          CommonCache.GetInstance().TimingPoints.Clear();
          await Navigation.PopAsync();
          return;
        }

        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
      }
      catch (Exception)
      {
        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
      }
    }

    /// <summary>
    /// A null argument only re-binds the current list. Otherwise a copy of the span is appended to
    /// m_currentOperList before re-binding.
    /// </summary>
    private void IninOperations(OperationSpan oper)
    {
      if (oper == null)
      {
        lvwDevices.ItemsSource = null;
        lvwDevices.ItemsSource = m_currentOperList;
        lvwDevices.HeightRequest = m_currentOperList.Count * 50;
      }
      else
      {
        foreach (var operation in new[] { oper })
        {
          m_currentOperList.Add(new OperationSpan { OpenTime = operation.OpenTime, CloseTime = operation.CloseTime});
        }
        lvwDevices.ItemsSource = null;
        lvwDevices.ItemsSource = m_currentOperList;
        lvwDevices.HeightRequest = m_currentOperList.Count * 50;
      }
    }

    private void AddOperation_Click(object sender, EventArgs e)
    {
      Navigation.PushAsync(new OperationPlanPage());
    }

    private void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      this.lvwDevices.SelectedItem = null;
    }

    #region dataType

    /// <summary>
    /// Opens the overlay list showing the loaded devices.
    /// </summary>
    private void TapGestureRecognizer_Tapped_DataType(object sender, EventArgs e)
    {
      UpdateDataTypeView(true);
      this.dataType_listView.ItemsSource = null;
      this.dataType_listView.ItemsSource = m_dataList;
      this.dataType_listView.HeightRequest = m_dataList.Count * 50;
    }

    /// <summary>
    /// Opens the same overlay but binds it to m_typeList instead of the devices.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {

      UpdateDataTypeView(true);
      this.dataType_listView.ItemsSource = null;
      this.dataType_listView.ItemsSource = m_typeList;
      this.dataType_listView.HeightRequest = m_typeList.Count * 50;
    }

    /// <summary>
    /// bgStack and groupStack are always shown or hidden together.
    /// </summary>
    private void UpdateDataTypeView(bool show)
    {
      if (show)
      {
        bgStack.IsVisible = true;
        groupStack.IsVisible = true;
      }
      else
      {
        bgStack.IsVisible = false;
        groupStack.IsVisible = false;
      }
    }

    #endregion

    #region deviceName
    private void TapGestureRecognizer_BGStackTapped(object sender, EventArgs e)
    {
      UpdateDataTypeView(false);
    }

    /// <summary>
    /// Picking any row just closes the overlay and clears the selection, so the same row can be
    /// tapped again.
    /// </summary>
    private async void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      UpdateDataTypeView(false);
      this.dataType_listView.SelectedItem = null;
    }

    private void TriggerPoint()
    {
      UpdateDataTypeView(true);

      this.dataType_listView.ItemsSource = null;
      this.dataType_listView.ItemsSource = m_typeList;
      this.dataType_listView.HeightRequest = m_typeList.Count * 50;
    }

    #endregion

    private async Task ResultTokenInvalid()
    {
      await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
      // The login flag is cleared only after the user dismisses the alert.
      CommonCache.GetInstance().Islogin = false;
      await this.Navigation.PopToRootAsync();
    }

    private void AddTimingDevice_Tapped(object sender, EventArgs e)
    {
      Navigation.PushAsync(new AddTimingDevicePage());
    }

    private void Remove_Tapped(object sender, EventArgs e)
    {
      // The tapped image button is assumed to sit two levels below its ViewCell, and the cell's
      // BindingContext is the span to remove.
      var button = (sender as ImageButton)?.Parent.Parent;
      ViewCell cell = (ViewCell)button;
      var data = cell?.BindingContext as OperationSpan;
      if (cell != null)
      {
        // Removes the span from the shared singleton list, then re-binds it and resizes the list
        // to 50 units per row.
        listOpertion.Remove(data);
        lvwDevices.ItemsSource = null;
        lvwDevices.ItemsSource = listOpertion;
        lvwDevices.HeightRequest = listOpertion.Count * 50;
      }
    }

    /// <summary>
    /// Validates as the user types and only shows alerts. BtnNext_Clicked repeats the checks on
    /// entry_model.Text before submitting.
    /// </summary>
    private void EntryModel_TextChanged(object sender, TextChangedEventArgs e)
    {
      var text = e.NewTextValue;
      if (text != null)
      {
        m_interval = text;
        if (m_interval == null || m_interval.Length == 0)
        {
          DependencyService.Get<IMessage>().ShortAlert("请输入间隔天数");
          return;
        }

        if (!BitUtils.IsVoildInt(m_interval))
        {
          DependencyService.Get<IMessage>().ShortAlert("请输入有效正整数");
          return;
        }

        if (Convert.ToInt32(m_interval) > 15)
        {
          DependencyService.Get<IMessage>().ShortAlert("间隔天数最大值15");
          return;
        }
      }
      else
      {
        // A null new text stores "0" as the interval.
        m_interval = "0";
      }

    }
  }
}
