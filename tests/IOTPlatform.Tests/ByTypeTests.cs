/*
 * Plays device pages of many types on the phone stub. Each test logs in through the shared
 * AppFixture and opens a device by name from the search page. It then checks the screen text that
 * phone.Run prints and the point values in the stub server's store. Switch tests tap a control,
 * assert the store changed at once, then wait with WaitFor for the pushed update to reach the
 * screen. xUnit shares one fixture, and so one server store, across every test of the class. Each
 * switch test first relies on its point still being "0".
 */
using System.Text.RegularExpressions;
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The device pages by type, opened by the dispatcher from the device search, played on the phone.</summary>
public class ByTypeTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public ByTypeTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// Looked up from the fixture's server on every access.
    /// </summary>
    Store Store => ServerHost.StoreOf(m_app.Server);

    /// <summary>
    /// Point values are read as strings, so switch states compare as "0" and "1".
    /// </summary>
    string Value(long pointId) => Store.Get(Store.Points, pointId).Value<string>("value");

    /// <summary>Finds the device by name on the search page and opens it.</summary>
    static string Open(Phone phone, string name)
    {
        // Taps the element showing 搜索, types the name into entContent, and opens row 0 of
        // lvwDevices. The name must therefore put the wanted device first in the results. The
        // returned text is the screen of the opened page.
        phone.Run("tap 搜索");
        phone.Run("type entContent " + name);
        return phone.Run("item lvwDevices 0");
    }

    /// <summary>The <paramref name="count"/> screen lines from the one that starts with <paramref name="start"/>.</summary>
    static string Block(string screen, string start, int count = 3)
    {
        // Lines are trimmed, so an indented tree line matches its prefix. For example, Block(s,
        // "[2]", 5) gives the "[2]" row header and the four lines after it. If no line matches,
        // the result is "", so a Contains assertion on it fails instead of throwing.
        var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
        int i = lines.FindIndex(l => l.StartsWith(start, StringComparison.Ordinal));
        return i < 0 ? "" : string.Join("\n", lines.Skip(i).Take(count));
    }


    [Fact]
    public void A_weather_station_shows_its_points()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "气象站");
        Assert.StartsWith("== WeatherPointPage ==", screen);
        Assert.Contains("Label lblTitle \"气象站\"", screen);
        Assert.Contains("ListView lvwPoints (3 items)", screen);
        Assert.Contains("Label \"21.5℃\"", screen);
        Assert.Contains("Label \"2.4m/s\"", screen);
    }

    [Fact]
    public void An_electric_valve_switches_and_the_push_updates_the_page()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "主管道电动阀");
        Assert.StartsWith("== DianDongTyperPage ==", screen);
        Assert.Equal("0", Value(61003));

        // The tap targets the AbsoluteLayout inside row 2 of lvwPoints. The next assertion runs
        // right after Run returns, so the server write is done by then.
        phone.Run("tap lvwPoints[2] AbsoluteLayout");
        Assert.Equal("1", Value(61003));
        // The wait ends only when row 2 shows the switch on and no ActivityIndicator is reported
        // running. Describe prints the indicator only while IsRunning is true.
        screen = WaitFor(phone, s => Block(s, "[2]", 5).Contains("Switch on") && !s.Contains("ActivityIndicator running"));
        Assert.Contains("Switch on", Block(screen, "[2]", 5));
        Assert.DoesNotContain("ActivityIndicator running", screen);
    }

    [Fact]
    public void A_test_device_refuses_a_zero_opening_time_and_opens_for_a_given_one()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "测试设备");
        Assert.StartsWith("== TestControlPage ==", screen);

        // With the opening time still empty, the tap only raises the toast and the point keeps
        // "0".
        screen = phone.Run("tap lvwPoints[0] AbsoluteLayout");
        Assert.Contains("[toast] 开启时间不能为0", screen);
        Assert.Equal("0", Value(70201));

        // Typing 5 into the Editor makes the same tap write both value 1 and openSpan 5.
        phone.Run("type Editor 5");
        screen = phone.Run("tap lvwPoints[0] AbsoluteLayout");
        Assert.Equal("1", Value(70201));
        Assert.Equal(5, Store.Get(Store.Points, 70201).Value<int>("openSpan"));
        Assert.Contains("Switch on", Block(screen, "[0]", 4));
    }

    [Fact]
    public void A_pest_monitor_shows_its_latest_catch_and_switches_its_screen()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "虫情测报灯");
        Assert.StartsWith("== PlantConditionPage ==", screen);
        Assert.Contains("Label lbl_kind \"2\"", screen);
        Assert.Contains("Label lbl_total \"15\"", screen);
        Assert.Contains("CollectionView CvwPoints (3 items)", screen);

        // Tapping the switch writes point 70404 at once. The screen catches up inside the
        // grid_switch block.
        phone.Run("tap Switch");
        Assert.Equal("1", Value(70404));
        screen = WaitFor(phone, s => Block(s, "Grid grid_switch", 5).Contains("Switch on"));
        Assert.Contains("Switch on", Block(screen, "Grid grid_switch", 5));

        screen = phone.Run("tap 查看更多>");
        Assert.StartsWith("== PlantConditionMorePage ==", screen);
    }

    [Fact]
    public void A_pump_room_starts_a_motor_and_clears_its_stop()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "泵房控制器");
        Assert.StartsWith("== BengFangKZPage ==", screen);

        phone.Run("tap sw_open_1");
        Assert.Equal("1", Value(70602));
        // The wait also polls the store until point 70603 reads "0", the stop that starting the
        // motor clears.
        screen = WaitFor(phone, s => Block(s, "Grid sw_open_1").Contains("Switch on") && Value(70603) == "0");
        Assert.Contains("Switch on", Block(screen, "Grid sw_open_1"));
        Assert.Equal("0", Value(70603));
    }

    [Fact]
    public void PLC_greenhouses_and_the_water_supply_switch_their_outputs()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "汇邦温室大棚一");
        Assert.StartsWith("== SXWenShiDaPeng1Page ==", screen);
        phone.Run("tap sw_zz_1");
        Assert.Equal("1", Value(70903));
        screen = WaitFor(phone, s => Block(s, "Grid sw_zz_1").Contains("Switch on"));
        Assert.Contains("Switch on", Block(screen, "Grid sw_zz_1"));
        phone.Run("tap sw_zz_2");
        Assert.Equal("1", Value(70906));
        WaitFor(phone, s => Block(s, "Grid sw_zz_2").Contains("Switch on"));

        // Two backs leave the device page and the search page, so the next Open starts from where
        // it expects.
        phone.Run("back");
        phone.Run("back");
        screen = Open(phone, "恒压供水");
        Assert.StartsWith("== HBHengyaGongshuiPage ==", screen);
        phone.Run("tap grid_auto");
        Assert.Equal("1", Value(71209));
        screen = WaitFor(phone, s => Block(s, "Grid grid_auto").Contains("Switch on"));
        Assert.Contains("Switch on", Block(screen, "Grid grid_auto"));

        phone.Run("back");
        phone.Run("back");
        screen = Open(phone, "智能储水罐");
        Assert.StartsWith("== ChuShuiGuanPage ==", screen);
        phone.Run("tap 补水阀");
        Assert.Equal("1", Value(71110));
        screen = WaitFor(phone, s => Block(s, "Label \"补水阀\"", 2).Contains("Switch on"));
        Assert.Contains("Switch on", Block(screen, "Label \"补水阀\"", 2));

        phone.Run("back");
        phone.Run("back");
        screen = Open(phone, "光控动水");
        Assert.Contains("Label \"故障\"", screen);
        Assert.Contains("Label \"旁路阀\"", screen);

        phone.Run("back");
        phone.Run("back");
        Assert.Contains("Label \"3号面被关\"", Open(phone, "汇邦温室大棚二"));
        phone.Run("tap sw_fz_3");
        Assert.Equal("1", Value(71010));
        WaitFor(phone, s => Block(s, "Grid sw_fz_3").Contains("Switch on"));

        phone.Run("back");
        phone.Run("back");
        var list = phone.Run("tap 设备");
        // The device list prints "[i]" and then the cell's name label on the next line. The regex
        // therefore captures the index of the row whose label is 439PLC大棚.
        var index = Regex.Match(list, @"\[(\d+)\]\s*\n\s*Label ""439PLC大棚""").Groups[1].Value;
        Assert.StartsWith("== PLC439Page ==", phone.Run("item lvwDevices " + index));
        phone.Run("tap sw_zz_1");
        Assert.Equal("1", Value(71309));
        screen = WaitFor(phone, s => Block(s, "Grid sw_zz_1").Contains("Switch on"));
        Assert.Contains("Label \"1号风机开\"", Block(screen, "Grid sw_zz_1"));
        // With output zz_1 switched on, tapping fz_1 is refused with this message, and point 71310
        // stays "0".
        Assert.Contains("请先操作至停，再控制", phone.Run("tap sw_fz_1"));
        Assert.Equal("0", Value(71310));
    }

    [Fact]
    public void A_single_channel_fertiliser_machine_switches_to_auto()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "单通道水肥机");
        Assert.StartsWith("== DantongdaoShuifeijiPage ==", screen);
        phone.Run("tap grid_auto");
        Assert.Equal("1", Value(70704));
        screen = WaitFor(phone, s => Block(s, "Grid grid_auto").Contains("Switch on"));
        Assert.Contains("Switch on", Block(screen, "Grid grid_auto"));
    }

    [Fact]
    public void A_guest_may_look_but_not_switch()
    {
        using var phone = m_app.LoggedIn("guest");
        Open(phone, "泵房控制器");
        var screen = phone.Run("tap sw_open_2");
        // The alert line reads "[alert] title | message | buttons". The empty title leaves two
        // spaces after "[alert]".
        Assert.Contains("[alert]  | 您无权限进行此操作 | 确定", screen);
        // The refused switch leaves point 70605 untouched.
        Assert.Equal("0", Value(70605));
    }

    [Fact]
    public void A_gateway_lists_the_devices_behind_it()
    {
        using var phone = m_app.LoggedIn();
        var screen = Open(phone, "智能网关");
        Assert.StartsWith("== LinkDevicePage ==", screen);
        Assert.Contains("Label \"温室开关控制器\"", screen);
        Assert.Contains("Label \"主管道电动阀\"", screen);
    }
}
