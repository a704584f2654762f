/*
 * These tests play a logged-in phone through the pages a device page opens (gateway offline
 * records, point history and its chart, device alarms, renaming) and through the camera list.
 * Steps are text commands to `Phone.Run`, such as tap, item, date, type, answer, back and toggle.
 * Each command returns the new screen dump, and the tests assert page headers, list item counts,
 * labels and toast or alert lines in it. Several tests also check the server store afterwards, to
 * show that a change reached the server and not only the page.
 */
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The pages a device page opens (history, alarms, settings) and the cameras, through the phone.</summary>
public class DetailTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public DetailTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>Home → 设备 → the greenhouse sensor (device 12, the third in the list).</summary>
    Phone SensorPage()
    {
        var phone = m_app.LoggedIn();
        phone.Run("tap 设备");
        // This check stops the helper early if the third list row does not open the real-data
        // page, so the tests below never start from a wrong page.
        Assert.StartsWith("== 实时数据 ==", phone.Run("item lvwDevices 2"));
        return phone;
    }

    [Fact]
    public void A_gateway_shows_its_online_and_offline_record_of_the_chosen_days()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 设备");
        // The first row of the device list is a gateway, and it opens the link-device page, not
        // the real-data page.
        Assert.StartsWith("== LinkDevicePage ==", phone.Run("item lvwDevices 0"));
        Assert.StartsWith("== OfflineRecordPage ==", phone.Run("tap 离线记录"));

        phone.Run("date dpStartDate 2024-04-29");
        var screen = phone.Run("date dpEndDate 2024-05-01");
        // The range 04-29 to 05-01 holds two online/offline records.
        Assert.Contains("ListView lvwOffLine (2 items)", screen);
        // The regex allows any whitespace, including line breaks, between the status label and the
        // following time label in the dump.
        Assert.Matches("上线\"\\s+Label \"2024-04-30 02:25:00", screen);
    }

    [Fact]
    public void Point_history_over_two_date_ranges_and_a_range_over_a_month_is_refused()
    {
        using var phone = SensorPage();
        Assert.StartsWith("== 实时数据 ==", phone.Run("tap 空气温度"));
        Assert.StartsWith("== HistoricalDataPage ==", phone.Run("item lvwPoints 0"));

        // Choosing this start date while the end date has not yet been set by the test is refused
        // with the one-month toast. The range is accepted only once the end date below is set
        // close to it.
        Assert.Contains("[toast] 历史数据查询不超过1个月", phone.Run("date dpStartDate 2024-04-30"));
        var screen = phone.Run("date dpEndDate 2024-05-02");
        Assert.Contains("ListView lvwData (4 items)", screen);
        // The maximum is the largest of the four readings 22.4, 27.9, 21.6 and 25.1, shown with
        // the unit sign.
        Assert.Contains("Label lblMax \"27.9℃\"", screen);

        screen = phone.Run("date dpStartDate 2024-05-02");
        // With start and end both on 05-02, the list is empty and the no-data text appears, rather
        // than an error.
        Assert.Contains("ListView lvwData (0 items)", screen);
        Assert.Contains("没有数据!", screen);

        phone.Run("back");
        phone.Run("back");
        phone.Run("back");
        // After backing out of the history, point and device pages, the search is opened on the
        // page that holds it.
        phone.Run("tap 搜索");
        phone.Run("type entContent 连栋温室");
        phone.Run("item lvwDevices 0");
        // On this multi-layer device, the second point opens a page titled with that point's own
        // name.
        Assert.StartsWith("== 2层湿度 ==", phone.Run("item lvwPoints 1"));
        phone.Run("date dpStartDate 2024-04-29");
        screen = phone.Run("date dpEndDate 2024-05-01");
        Assert.Contains("[legend] 1层湿度 2层湿度 3层湿度 4层湿度 5层湿度 6层湿度", screen);
        Assert.Contains("[legend] 1层温度 2层温度 3层温度 4层温度 5层温度 6层温度", screen);
        Assert.Contains("[bar] 1层湿度 2024-04-29 08:00:00 57.00", screen);
        Assert.Contains("[bar] 6层温度 2024-05-01 08:00:00 25.00", screen);
        // There are 36 bars: 12 series, six humidity and six temperature, times the 3 readings
        // each has in 04-29 to 05-01. That matches the 3 list items each series shows below.
        Assert.Equal(36, screen.Split('\n').Count(l => l.TrimStart().StartsWith("[bar] ")));
        Assert.Contains("ListView lvwData (3 items)", phone.Run("tap ShowHumidity"));
        phone.Run("back");
        Assert.Contains("ListView lvwData (3 items)", phone.Run("tap ShowTemperature"));
    }

    [Fact]
    public void Device_alarm_history_lists_the_alarms_of_the_chosen_days()
    {
        using var phone = SensorPage();
        phone.Run("tap ibtnMore");
        // The alarm list opens empty for its default dates, and alarms appear only after the start
        // date is moved back.
        Assert.Contains("ListView lvwAlarms (0 items)", phone.Run("tap ibtnAlarms"));
        var screen = phone.Run("date dpStartDate 2024-04-28");
        Assert.Contains("ListView lvwAlarms (2 items)", screen);
        // The alarm line shows the point, the alarm text and the 27.9℃ value that set it off.
        Assert.Contains("空气温度过高 27.9℃", screen);
    }

    [Fact]
    public void Renaming_a_device_refuses_an_empty_name_and_shows_the_new_name_in_the_device_list()
    {
        using var phone = SensorPage();
        phone.Run("tap ibtnMore");
        phone.Run("tap lblDeviceName");
        // The command types a single space, which is treated as an empty name. The alert that
        // follows has an empty title.
        phone.Run("type edtValue  ");
        Assert.Contains("[alert]  | 请输入名称 | 确定", phone.Run("tap btnSave"));
        // The alert must be answered before the field can be typed into again.
        phone.Run("answer 确定");

        phone.Run("type edtValue 一号温室环境站");
        Assert.Contains("lblDeviceName \"一号温室环境站\"", phone.Run("tap btnSave"));
        phone.Run("back");
        phone.Run("back");
        phone.Run("back");
        Assert.Contains("一号温室环境站", phone.Run("tap 设备"));
        // The new name reaches both the device list on the phone and device 12 in the server
        // store.
        Assert.Equal("一号温室环境站", ServerHost.StoreOf(m_app.Server).Get(Store.Devices, 12).Value<string>("name"));
    }

    [Fact]
    public void Cameras_list_search_watch_turn_add_rename_and_delete()
    {
        using var phone = m_app.LoggedIn();
        var store = ServerHost.StoreOf(m_app.Server);
        // Both numbers in the title rise by one when a camera is added and fall back when it is
        // deleted. The checks below rely on this.
        Assert.Contains("lblTitle \"摄像机(1/2)\"", phone.Run("tap 视频"));

        phone.Run("tap 搜索");
        var screen = phone.Run("type entContent 果园");
        Assert.Contains("ListView lvwDevices (1 items)", screen);
        Assert.Contains("果园枪机", screen);
        // Going back clears the search, so the list rows below are indexed over all cameras again.
        phone.Run("back");

        screen = phone.Run("item lvwDevices 0");
        Assert.Contains("lblVideoName \"一号温室球机\"", screen);
        Assert.Contains("ezopen://open.ys7.com/C10000001/1.hd.live", screen);
        // One tap on the left arrow gives no toast. The two checks below show that it sends a
        // start call and then a stop call for direction 2.
        Assert.DoesNotContain("[toast]", phone.Run("tap Video_Left"));
        Assert.Contains(store.All(DetailApi.PtzCalls), c => c.Value<string>("action") == "start" && c.Value<int>("direction") == 2);
        Assert.Contains(store.All(DetailApi.PtzCalls), c => c.Value<string>("action") == "stop" && c.Value<int>("direction") == 2);
        phone.Run("back");

        phone.Run("tap add.png");
        phone.Run("type entry_name x");
        // Typing and then clearing the name leaves the field empty, so saving is refused by the
        // name check before any other field is looked at.
        phone.Run("type entry_name ");
        Assert.Contains("[toast] 请输入设备名称", phone.Run("tap btnSave"));
        phone.Run("type entry_name 果园二号球机");
        phone.Run("type entry_code C10000003");
        phone.Run("type entry_key demo-app-key");
        phone.Run("type entry_secret demo-app-secret");
        phone.Run("type entry_TDH 1");
        phone.Run("type entry_addr ezopen://open.ys7.com/C10000003/1.hd.live");
        screen = phone.Run("tap btnSave");
        Assert.Contains("[toast] 设备添加成功", screen);
        // The toast and the updated title come in the same dump as the save, so the list refreshes
        // at once.
        Assert.Contains("lblTitle \"摄像机(2/3)\"", screen);

        // The new camera is the third row, index 2, because it was added after the two seeded
        // cameras.
        phone.Run("item lvwDevices 2");
        phone.Run("tap more.png");
        phone.Run("tap lblDeviceName");
        phone.Run("type edtValue 果园东门球机");
        Assert.Contains("lblDeviceName \"果园东门球机\"", phone.Run("tap btnSave"));

        // Delete asks for confirmation first. Only the answer below removes the camera, from both
        // the list and the store.
        phone.Run("tap Renve.png");
        screen = phone.Run("answer 是");
        Assert.Contains("[toast] 删除成功", screen);
        Assert.Contains("lblTitle \"摄像机(1/2)\"", screen);
        Assert.DoesNotContain(store.All(DetailApi.Videos), v => v.Value<string>("comCode") == "C10000003");
    }
}
