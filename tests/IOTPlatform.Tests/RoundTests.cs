/*
 * Plays the round (rotation) plan pages reached from the 我的 tab. Run sends several commands in
 * order and drops their screens. AddPlan and AddGroup fill in a form and return the screen after
 * its final save, so the caller can check the list. The single test creates two plans and adds
 * groups and points to the first. It then taps lblStatus to send, pause, start and resume the
 * plan, resets it, and checks the stored status.
 */
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>Round (rotation) plans, played on the phone from the 我的 tab.</summary>
public class RoundTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public RoundTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// Screens between commands are thrown away; callers check what they need with a separate
    /// phone.Run.
    /// </summary>
    static void Run(Phone phone, params string[] lines)
    {
        foreach (var line in lines)
        {
            phone.Run(line);
        }
    }

    /// <summary>On AddRoundPlansPage (built in code: its views have no x:Name): name, start, valves, cycles, the first gateway, interval.</summary>
    static string AddPlan(Phone phone, string name, string date)
    {
        // The views are found by type and position (Entry#1 to #3, DatePicker), so changing the
        // page's field order breaks these commands. 请选择网关 picks the first gateway, and tapping 0
        // 分钟 opens the picker for a 20-minute interval.
        Run(phone, "tap add.png", "type Entry#1 " + name, "date DatePicker " + date, "tap 00:00", "time CustomTimePicker 06:30", "tap 确定",
            "type Entry#2 2", "type Entry#3 3", "tap 请选择网关", "item ListView 0", "tap 0 分钟", "time CustomTimePicker 00:20", "tap 确定");
        return phone.Run("tap 保存");
    }

    static string AddGroup(Phone phone, string name, string span)
    {
        // The span, given as HH:mm, is the group's duration and later shows as its label.
        Run(phone, "tap btn_devAdd", "type lblname " + name, "tap start_layout", "time new_timepicker " + span, "tap 确定");
        return phone.Run("tap add.png");
    }

    [Fact]
    public void A_round_plan_gets_groups_with_points_and_is_sent_paused_started_and_reset()
    {
        using var phone = m_app.LoggedIn();
        Run(phone, "tab 我的", "tap 轮灌程序");
        AddPlan(phone, "东区轮灌", "2030-05-01");
        // After the second plan, the plan list holds two items.
        Assert.Contains("ListView lvwDevices (2 items)", AddPlan(phone, "西区轮灌", "2030-05-02"));

        phone.Run("item lvwDevices 0");
        AddGroup(phone, "第一组", "00:30");
        var screen = AddGroup(phone, "第二组", "00:40");
        Assert.Contains("Label \"第二组\"", screen);
        Assert.Contains("Label \"00:40\"", screen);

        // The checkboxes in rows 0 and 1 have different names; ticking both gives two points in
        // lvwPoint.
        Run(phone, "item lvwDevices 0", "tap btn_add", "toggle lvwDevices[0] CheckBox", "toggle lvwDevices[1] zero_checkBox");
        Assert.Contains("ListView lvwPoint (2 items)", phone.Run("tap btnSave"));
        Run(phone, "tap layout_name", "type edtValue 东一组", "tap btnSave");
        Assert.Contains("Label \"东一组\"", phone.Run("back"));
        // A plan with an empty group cannot be sent, and the message names that group.
        Assert.Contains("设备组第二组设备为空！", phone.Run("tap lblStatus"));
        // Deletes the empty second group and confirms with 是.
        Run(phone, "item lvwDevices 1", "tap Renve.png", "answer 是");

        Run(phone, "tap 当前轮数", "type edtValue abc");
        // A count that is not a number is refused with 循环次数无效.
        Assert.Contains("循环次数无效", phone.Run("tap btnSave"));
        Run(phone, "answer 确定", "type edtValue 2");
        Assert.Contains("lblCycleTimes \"0/2\"", phone.Run("tap btnSave"));

        // Each tap on lblStatus moves the plan on one step: sent, then paused, then running the
        // first group in cycle 1/2, then paused again with 恢复任务 offered.
        Assert.Contains("lblStatus \"暂停任务\"", phone.Run("tap lblStatus"));
        Assert.Contains("lbl_timecount \"程序暂停\"", phone.Run("tap lblStatus"));
        screen = phone.Run("tap lblStatus");
        Assert.Contains("lbl_roundIndex \"东一组\"", screen);
        Assert.Contains("lblCycleTimes \"1/2\"", screen);
        // The countdown starts from the 30-minute group, and the pattern also allows 29 minutes in
        // case a second passes before the screen is read.
        Assert.Matches("lbl_timecount \"00:(29|30):[0-9]{2}\"", screen);
        Assert.Contains("lblStatus \"恢复任务\"", phone.Run("tap lblStatus"));
        screen = phone.Run("tap 重置任务");
        Assert.Contains("lblStatus \"下发任务\"", screen);
        // After the reset, the first stored plan has status 0 again.
        Assert.Equal(0, ServerHost.StoreOf(m_app.Server).All(RoundApi.Plans).First().Value<int>("status"));
    }
}
