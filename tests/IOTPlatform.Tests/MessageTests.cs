/*
 * Tests the 通知 tab's real-time alarm list and acknowledgement, the alarm history search, pushed
 * notices and the 统计 pages. The Store property reads the shared server data, so a test can seed an
 * alarm before the phone opens a page or change one while a page is open. Alarms() logs in and
 * opens the 通知 tab. Expected list counts include the fixture's own alarms as well as the ones
 * added here. Settle waits a fixed time so a background push can reach the screen before the dump
 * is taken.
 */
using Newtonsoft.Json.Linq;
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>Real-time alarms and their acknowledgement, alarm history, pushed notices and data statistics.</summary>
public class MessageTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public MessageTests(AppFixture app)
    {
        m_app = app;
    }

    Store Store => ServerHost.StoreOf(m_app.Server);

    Phone Alarms()
    {
        var phone = m_app.LoggedIn();
        phone.Run("tab 通知");
        return phone;
    }

    [Fact]
    public void Acknowledging_an_alarm_needs_a_note_and_takes_it_off_the_real_time_list()
    {
        // Adds an unacknowledged alarm (status 0); with it, the real-time list is expected to hold
        // three items.
        Store.Add(DetailApi.Alarms, new JObject
        {
            ["name"] = "二氧化碳", ["deviceId"] = 12, ["deviceName"] = "温室环境采集器", ["alarmTime"] = "2024-05-01 09:00:00",
            ["content"] = "二氧化碳过高 1200ppm", ["status"] = 0,
        });
        using var phone = Alarms();
        var screen = phone.Show();
        Assert.Contains("ListView msg_listview (3 items)", screen);
        Assert.Contains("二氧化碳过高 1200ppm", screen);

        // Item 0 has to be the alarm just added, because after the save its content is expected to
        // be gone from the list.
        Assert.StartsWith("== AlarmAckPage ==", phone.Run("item msg_listview 0"));
        phone.Run("type edtValue 已通风");
        // Typing an empty value clears the note again, so btnSave is refused with the 请输入报警确认信息
        // alert.
        phone.Run("type edtValue ");
        Assert.Contains("[alert]  | 请输入报警确认信息 | 确定", phone.Run("tap btnSave"));
        phone.Run("answer 确定");

        phone.Run("type edtValue 已通风");
        screen = phone.Run("tap btnSave");
        // An acknowledged alarm leaves the real-time list, which drops from three items to two.
        Assert.Contains("ListView msg_listview (2 items)", screen);
        Assert.DoesNotContain("二氧化碳过高", screen);
        var acked = Store.Where(DetailApi.Alarms, a => a.Value<string>("name") == "二氧化碳").Single();
        // The stored alarm gets the note, the name of the acknowledging user and status 1.
        Assert.Equal(("已通风", "王管理", 1), (acked.Value<string>("ackContent"), acked.Value<string>("ackName"), acked.Value<int>("status")));
    }

    [Fact]
    public void An_alarm_acknowledged_meanwhile_elsewhere_is_refused()
    {
        var alarm = Store.Add(DetailApi.Alarms, new JObject
        {
            ["name"] = "光照度", ["deviceId"] = 12, ["deviceName"] = "温室环境采集器", ["alarmTime"] = "2024-05-02 12:00:00",
            ["content"] = "光照度过高", ["status"] = 0,
        });
        using var phone = Alarms();
        phone.Run("item msg_listview 0");
        // Sets ackTime in the store after the ack page opened, so the note saved next is refused
        // with 报警已确认.
        Store.Update(DetailApi.Alarms, Store.Id(alarm), a => a["ackTime"] = "2024-05-02 12:05:00");
        phone.Run("type edtValue 已拉遮阳网");
        Assert.Contains("[alert]  | 报警已确认 | 确定", phone.Run("tap btnSave"));
    }

    [Fact]
    public void Alarm_history_is_searched_by_date_and_refuses_a_start_after_the_end()
    {
        // Stamped with the current time, so the history page shows this alarm before any date is
        // chosen.
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Store.Add(DetailApi.Alarms, new JObject
        {
            ["name"] = "风速", ["deviceId"] = 12, ["deviceName"] = "温室环境采集器", ["alarmTime"] = now, ["content"] = "风速过大", ["status"] = 1, ["ackTime"] = now,
        });
        using var phone = Alarms();
        Assert.Contains("风速过大", phone.Run("tap 历史"));
        // Moving the start date earlier brings in older alarms seeded by the fixture.
        phone.Run("date dpStartDate 2024-04-27");
        var screen = phone.Run("tap btnSave");
        Assert.Contains("空气温度过高 27.9℃", screen);
        Assert.Contains("土壤湿度过低 18.5%", screen);

        phone.Run("date dpStartDate 2024-04-29");
        // A two-day window narrows the list to one alarm, the one with the 已开风机 note.
        phone.Run("date dpEndDate 2024-04-30");
        screen = phone.Run("tap btnSave");
        Assert.Contains("ListView lvwAlarms (1 items)", screen);
        Assert.Contains("已开风机", screen);

        phone.Run("date dpStartDate 2024-05-02");
        // A start date later than the end date is refused with a toast, before any list is shown.
        Assert.Contains("[toast] 开始时间不能大于结束时间", phone.Run("tap btnSave"));
    }

    [Fact]
    public async Task A_pushed_message_is_shown_only_when_push_is_turned_on()
    {
        using var phone = m_app.LoggedIn();
        var push = ServerHost.PushOf(m_app.Server);
        await push.MessageAsync(new JObject { ["type"] = 1, ["content"] = "果园土壤采集器-土壤湿度: 过低" });
        // A notice pushed before swNetwork is turned on does not show up as a toast.
        Assert.DoesNotContain("[toast] 果园土壤采集器", Settle(phone));

        phone.Run("tab 我的");
        phone.Run("tap lblAccount");
        // swNetwork on the account page turns on the display of pushed notices.
        phone.Run("toggle swNetwork");
        await push.MessageAsync(new JObject { ["type"] = 1, ["content"] = "果园土壤采集器-土壤湿度: 过低" });
        Assert.Contains("[toast] 果园土壤采集器-土壤湿度: 过低", Settle(phone));
    }

    /// <summary>
    /// Sleeps 500 ms so the push can arrive and be drawn, then uses "show" to take the screen
    /// without acting on it.
    /// </summary>
    static string Settle(Phone phone)
    {
        Thread.Sleep(500);
        return phone.Run("show");
    }

    [Fact]
    public void A_statistic_is_read_by_day_and_by_month_and_a_reversed_span_is_refused()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 统计");
        // 新建统计 only gives a 'not open yet' toast.
        Assert.Contains("[toast] 功能暂未开放", phone.Run("tap 新建统计"));
        Assert.Contains("Label lbl_tjpoint \"1号水泵\"", phone.Run("item lv_statistic 0"));

        phone.Run("date start_day 2024-05-01");
        phone.Run("date end_day 2024-04-29");
        Assert.Contains("[toast] 开始时间不能大于结束时间", phone.Run("tap btnSave"));

        phone.Run("type one_entry_ld2 x");
        // Row 1 of the condition list gives the by-day query with picker_day, and row 2 gives the
        // by-month query with picker_month.
        phone.Run("item condition_listview 1");
        phone.Run("date picker_day 2024-04-30");
        var screen = phone.Run("tap btnSave");
        // For the chosen day, the statistic shows a total of 5.25kWh and a run time of 2小时30分.
        Assert.Contains("Label lbl_acount \"5.25kWh\"", screen);
        Assert.Contains("Label \"2小时30分\"", screen);

        phone.Run("type one_entry_ld2 x");
        phone.Run("item condition_listview 2");
        phone.Run("date picker_month 2024-04-01");
        screen = phone.Run("tap btnSave");
        // A month query lists its spans, two here, with a 6.75kWh total.
        Assert.Contains("ListView listview_month_span (2 items)", screen);
        Assert.Contains("Label lbl_acount \"6.75kWh\"", screen);

        // Tapping a span opens its detail page, which shows that span's own amount.
        screen = phone.Run("item listview_month_span 1");
        Assert.StartsWith("== StatisticSubDetailPage ==", screen);
        Assert.Contains("Label \"3.75kWh\"", screen);
    }
}
