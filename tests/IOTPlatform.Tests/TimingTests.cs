/*
 * Scripts a logged-in Phone through the 我的 tab with text commands, then checks both the rendered
 * screen text and the records held in the stub server's store. The first test creates a timing
 * plan, adds and edits spans, disables it, changes its end date and deletes its points. The second
 * test creates a PLC timing program, adds an item and cycles btnSend through send, stop and start,
 * then checks that a guest's edit is refused. Both tests share one AppFixture, and each opens its
 * own phone with using so it is disposed when the test ends.
 */
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>Timing plans and PLC timing programs, played on the phone from the 我的 tab.</summary>
public class TimingTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public TimingTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// Runs the commands in order and discards each resulting screen, so callers use phone.Run
    /// directly whenever they need to assert on a screen.
    /// </summary>
    static void Run(Phone phone, params string[] lines)
    {
        foreach (var line in lines)
        {
            phone.Run(line);
        }
    }

    /// <summary>On OperationPlanPage: the opening time and how long it stays open, from the time wheel.</summary>
    static string AddSpan(Phone phone, string open, string span)
    {
        // The end_layout wheel sets how long the span stays open, not a clock time. An open time
        // of 08:00 with a span of 00:30 is stored as closeTime 08:30:00, as the first test
        // asserts.
        Run(phone, "tap Increase.png", "tap start_layout", "time new_timepicker " + open, "tap 确定", "tap end_layout", "time new_timepicker " + span, "tap 确定");
        return phone.Run("tap btnSave");
    }

    [Fact]
    public void A_timing_plan_is_added_with_spans_and_points_edited_and_deleted()
    {
        using var phone = m_app.LoggedIn();
        // Typing x and then an empty value leaves the name blank, so the next save must show the
        // empty-name toast.
        Run(phone, "tab 我的", "tap 定时程序", "tap add.png", "type lbl_pointsName x", "type lbl_pointsName ");
        Assert.Contains("[toast] 名称不能为空", phone.Run("tap btnSave"));
        Run(phone, "type lbl_pointsName 东区灌溉", "date dpEndDate 2030-01-20", "type entry_model 2");
        Assert.Contains("Label \"08:00:00\"", AddSpan(phone, "08:00", "00:30"));
        var screen = phone.Run("tap btnSave");
        Assert.Contains("Label \"东区灌溉\"", screen);
        Assert.Contains("Label \"隔2天\"", screen);

        // Unchecking the row's box turns the plan off, which the store then shows as isEnabled
        // false.
        Assert.Contains("lbl_open \"关闭\"", phone.Run("toggle lvwDevices[0] check_box"));
        var store = ServerHost.StoreOf(m_app.Server);
        var plan = store.All(TimingApi.Plans).Single(p => p.Value<string>("name") == "东区灌溉");
        Assert.False(plan.Value<bool>("isEnabled"));
        Assert.Equal("08:30:00", store.All(TimingApi.Operations).Single().Value<string>("closeTime"));

        phone.Run("item lvwDevices 0");
        Run(phone, "tap Increase.png#2", "toggle lvwDevices[0] CheckBox", "toggle lvwDevices[2] zero_checkBox");
        screen = phone.Run("tap btnSave");
        Assert.Contains("ListView lvwPoint (2 items)", screen);
        Assert.Contains("温室卷帘控制", screen);
        Assert.Contains("ListView lvwDevices (2 items)", AddSpan(phone, "12:00", "00:10"));
        phone.Run("item lvwDevices 0");
        Run(phone, "tap end_layout", "time new_timepicker 09:00", "tap 确定");
        Assert.Contains("修改成功", phone.Run("tap btnSave"));
        // Two operations now exist, so the query picks the one opened at 08:00. Its end was edited
        // to 09:00, and that value is stored directly as closeTime.
        Assert.Equal("09:00:00", store.All(TimingApi.Operations).Single(o => o.Value<string>("openTime") == "08:00:00").Value<string>("closeTime"));
        Assert.Contains("修改成功", phone.Run("date lblendData 2030-01-31"));
        Assert.Equal("2030-01-31", store.Get(TimingApi.Plans, StubServer.Store.Id(plan)).Value<string>("endDate"));
        // A value of 20 is outside the allowed 0~15 interval, so it is rejected with a range
        // message.
        Assert.Contains("间隔天数范围0~15", phone.Run("type entry_model 20"));

        // Deleting the first span leaves only the 12:00 span in the list.
        phone.Run("tap lvwDevices[0] ImageButton");
        screen = phone.Run("answer 是");
        Assert.Contains("ListView lvwDevices (1 items)", screen);
        Assert.Contains("Label \"12:00:00\"", screen);
        phone.Run("tap Renve.png");
        Assert.Contains("ListView lvwDevices (0 items)", phone.Run("answer 是"));
        Assert.Empty(store.All(TimingApi.PlanPoints));
    }

    [Fact]
    public void A_PLC_timing_program_gets_items_and_is_sent_stopped_and_started()
    {
        using var phone = m_app.LoggedIn();
        Run(phone, "tab 我的", "tap PLC定时程序", "tap add.png", "type lbl_pointsName 大棚补光");
        // A name alone is not enough to save, so the first save reports empty fields.
        Assert.Contains("有空余项，请重新填写", phone.Run("tap btnSave"));
        Run(phone, "answer 确定", "tap BtnMonday", "tap BtnWednesday", "tap 请选择网关", "item type_listview 0", "type lbl_description 补光灯");
        var screen = phone.Run("tap btnSave");
        Assert.Contains("Label \"大棚补光\"", screen);
        Assert.Contains("Label \"未下发\"", screen);

        Run(phone, "item lvwDevices 0", "item CollectionView 0", "tap start_layout", "time new_timepicker 18:30", "tap 确定", "type lblopenSpan 300");
        // A span of 300 is rejected with the empty-option message, while 45 is accepted.
        Assert.Contains("不能有空选项", phone.Run("tap Increase.png"));
        phone.Run("type lblopenSpan 45");
        screen = phone.Run("tap Increase.png");
        Assert.Contains("Label \"18:30\"", screen);
        // Each tap on btnSend advances it one step: the first sends and shows 停止, the second shows
        // 启动, and the third starts the task.
        Assert.Contains("Button btnSend \"停止\"", phone.Run("tap btnSend"));
        Assert.Contains("Button btnSend \"启动\"", phone.Run("tap btnSend"));
        Assert.Contains("任务启动成功", phone.Run("tap btnSend"));
        var program = ServerHost.StoreOf(m_app.Server).All(TimingApi.Programs).Single();
        Assert.Equal(1, program.Value<int>("status"));
        // Tapping Monday and Wednesday is expected to store a weekMode of 2 + 8 = 10.
        Assert.Equal(2 + 8, program.Value<int>("weekMode"));

        using var guest = m_app.LoggedIn("guest");
        Run(guest, "tab 我的", "tap PLC定时程序", "item lvwDevices 0");
        // A guest may open the program but not change its days.
        Assert.Contains("您无权限进行此操作", guest.Run("tap week_layout[2] BtnMonday"));
        Assert.Contains("Button BtnMonday \"\" Tuesday.png", guest.Run("answer 确定"));
    }
}
