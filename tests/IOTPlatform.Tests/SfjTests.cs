/*
 * Drives the water-fertiliser machine's pages on the phone stub after opening it from the device
 * list. Results are checked both on the printed screens and in the stub server's store: points and
 * the SfjApi collections. Most tests add a record through the UI and delete it again, because
 * xUnit shares the fixture and its store across all tests of the class. The six-way sensor test
 * seeds the store directly and removes its records in a finally block. The last test calls the
 * server's HTTP API with a token fetched by ClientAsync. Index converts text on a screen into the
 * list index that the item and toggle commands take.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The water-fertiliser machine (device 14): console, devices and valves, pump room, formulas, programs, lands, logs, triggers, gateways.</summary>
public class SfjTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public SfjTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>Logs in and opens the machine from the device list (the dispatcher picks ShuifeiJiControlPage).</summary>
    Phone OpenMachine()
    {
        // The returned phone is not disposed here; each caller owns it through a using.
        var phone = m_app.LoggedIn();
        var list = phone.Run("tap 设备");
        // The device list prints "[i]" with the cell's name label on the next line. The regex
        // therefore yields the row index of 水肥一体机.
        var index = Regex.Match(list, @"\[(\d+)\]\s*\n\s*Label ""水肥一体机""").Groups[1].Value;
        var screen = phone.Run("item lvwDevices " + index);
        Assert.StartsWith("== ShuifeiJiControlPage ==", screen);
        return phone;
    }

    async Task<HttpClient> ClientAsync()
    {
        // Logs in with the password grant as admin. The client id and secret come from the first
        // record in Store.Clients.
        var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        var client = ServerHost.StoreOf(m_app.Server).All(Store.Clients)[0];
        var login = await http.PostAsync("api/user/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = "admin", ["password"] = "123456", ["grant_type"] = "password",
            ["client_id"] = client.Value<string>("clientId"), ["client_secret"] = client.Value<string>("clientSecret"),
        }));
        var token = JObject.Parse(await login.Content.ReadAsStringAsync()).Value<string>("access_token");
        // Every later request on this client carries the bearer token.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http;
    }

    static StringContent Body(string json) => new StringContent(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Awaits the request first, then parses the response body as a JSON object.
    /// </summary>
    static async Task<JObject> JsonAsync(Task<HttpResponseMessage> call) => JObject.Parse(await (await call).Content.ReadAsStringAsync());

    /// <summary>The index of the list item whose lines hold <paramref name="text"/>.</summary>
    static int Index(string screen, string text)
    {
        // The text is usually passed with its quotes, so it matches whole label text: "\"1号阀\""
        // does not match inside "\"11号阀\"".
        int at = screen.IndexOf(text, StringComparison.Ordinal);
        Assert.True(at >= 0, text + " is not on the screen");
        // The last "[n]" before the text is the header of the row that holds it. For example, on
        // "[0]…1号阀…[1]…2号阀" the text 2号阀 gives 1. If no header comes before the text, Last throws.
        var item = Regex.Matches(screen.Substring(0, at), @"\[(\d+)\]").Last();
        return int.Parse(item.Groups[1].Value);
    }

    [Fact]
    public void The_console_counts_the_lands_by_state_and_opens_the_settings_page()
    {
        using var phone = OpenMachine();
        var screen = phone.Show();
        // The console shows one land in the watering state and one in low temperature.
        Assert.Contains("Label lbl_land_water \"1\"", screen);
        Assert.Contains("Label lbl_land_lowtemp \"1\"", screen);

        screen = phone.Run("tap 系统设置");
        Assert.StartsWith("== ShuifeiJiSettingPage ==", screen);
        Assert.Contains("网关设置", screen);
    }

    [Fact]
    public void Valves_of_the_machine_switch_by_type()
    {
        using var phone = OpenMachine();
        var screen = phone.Run("tap 控制管理");
        Assert.Contains("Label \"电磁阀\"", screen);
        Assert.Contains("Label \"2号电磁阀\"", screen);

        // Tapping row 1's switch sends the command. Point 1412 reads "1" once the screen shows the
        // switch on.
        phone.Run("tap lvw_devices[1] AbsoluteLayout");
        Assert.Contains("Switch on", Until(phone, "Switch on"));
        Assert.Equal("1", ServerHost.StoreOf(m_app.Server).Get(Store.Points, 1412).Value<string>("value"));

        // Picking the second entry of the type bar filters the list to that type. The valve from
        // the first type disappears.
        screen = phone.Run("item type_lands 1");
        Assert.Contains("Label \"施肥泵\"", screen);
        Assert.DoesNotContain("2号电磁阀", screen);
    }

    [Fact]
    public void A_six_way_sensor_of_the_machine_shows_its_twelve_values_in_pairs()
    {
        var store = ServerHost.StoreOf(m_app.Server);
        // The new type has orderNo 4 and id 33. The device points at it through wfTypeId and hangs
        // under machine 14.
        var type = store.Add(SfjApi.DeviceTypes, new JObject { ["machineId"] = 14, ["name"] = "六路温湿度", ["orderNo"] = 4, ["id"] = 33 });
        var device = store.Add(Store.Devices, new JObject { ["name"] = "六路温湿度", ["comCode"] = "3300001405", ["typeId"] = -1, ["wfTypeId"] = 33, ["parentId"] = 14, ["offAlm"] = false, ["lastTime"] = "2024-05-01 08:00:00", ["image"] = "" });
        // Odd i gives a temperature and even i a humidity, and (i + 1) / 2 is the channel. For
        // example, i = 7 gives 温度4 with value "7℃" and i = 8 gives 湿度4 with "8%".
        var points = Enumerable.Range(1, 12).Select(i => store.Add(Store.Points, new JObject
        {
            ["deviceId"] = device["id"], ["name"] = (i % 2 == 1 ? "温度" : "湿度") + ((i + 1) / 2), ["unit"] = i % 2 == 1 ? "℃" : "%",
            ["signalType"] = 1, ["dataType"] = 2, ["rwMode"] = 0, ["store"] = 1, ["value"] = i.ToString(), ["updateTime"] = "2024-05-01 08:00:00",
        })).ToList();
        try
        {
            using var phone = OpenMachine();
            phone.Run("tap 控制管理");
            // Index 3 is the fourth type, where the seeded type is expected to appear.
            var screen = phone.Run("item type_lands 3");
            // Channel 4 pairs values 7 and 8 into one label, and channel 6 pairs 11 and 12.
            Assert.Contains("Label \"7℃ / 8%\"", screen);
            Assert.Contains("Label \"11℃ / 12%\"", screen);
        }
        finally
        {
            // Removal runs even when an assertion fails: points first, then the device, then the
            // type. This keeps the shared store as other tests expect it.
            points.ForEach(p => store.Remove(Store.Points, Store.Id(p)));
            store.Remove(Store.Devices, Store.Id(device));
            store.Remove(SfjApi.DeviceTypes, Store.Id(type));
        }
    }

    [Fact]
    public void The_pump_room_lists_the_points_and_switches_one()
    {
        using var phone = OpenMachine();
        var screen = phone.Run("tap 泵房监测");
        Assert.StartsWith("== BengFangSetingPage ==", screen);
        Assert.Contains("Label \"1.20mS/cm\"", screen);
        Assert.Contains("Switch off", screen);

        // Row 2 switches point 403 directly.
        phone.Run("tap lvwPoints[2] AbsoluteLayout");
        Assert.Equal("1", ServerHost.StoreOf(m_app.Server).Get(Store.Points, 403).Value<string>("value"));

        // Row 6 opens a number entry instead. The value 45 is confirmed, written to point 407 and
        // shown as 45Hz.
        phone.Run("tap lvwPoints[6] AbsoluteLayout");
        phone.Run("type Entry_Number 45");
        phone.Run("tap 确定");
        Assert.Contains("Label \"45Hz\"", Until(phone, "45Hz"));
        Assert.Equal("45", ServerHost.StoreOf(m_app.Server).Get(Store.Points, 407).Value<string>("value"));
    }

    [Fact]
    public void Formulas_are_added_edited_and_deleted_and_a_nameless_one_is_refused()
    {
        using var phone = OpenMachine();
        phone.Run("tap 配方设置");
        phone.Run("tap add.png");
        // Saving before any field is filled is refused by name.
        Assert.Contains("[toast] 请输入配方名称", phone.Run("tap 保存"));
        phone.Run("type entry_name 测试配方");
        phone.Run("type entry_ec 1.2");
        phone.Run("type entry_ph 6.0");
        var screen = phone.Run("tap 保存");
        Assert.Contains("[toast] 配方添加成功", screen);
        // The new formula's row index is read from the list shown after the save, and it is reused
        // for the edit and the delete.
        var index = Regex.Match(screen, @"\[(\d+)\]\s*\n\s*Label ""测试配方""").Groups[1].Value;

        phone.Run("item lvw_peifang " + index);
        phone.Run("type entry_name 测试配方二");
        screen = phone.Run("tap 保存");
        Assert.Contains("Label \"测试配方二\"", screen);

        phone.Run("item lvw_peifang " + index);
        phone.Run("tap 删除配方");
        // Deletion asks for confirmation; answering 是 carries it out.
        screen = phone.Run("answer 是");
        Assert.Contains("[toast] 删除成功", screen);
        Assert.DoesNotContain("测试配方二", screen);
    }

    [Fact]
    public void A_common_program_needs_valves_and_is_added_edited_and_deleted()
    {
        using var phone = OpenMachine();
        phone.Run("tap 程序设置");
        // The list is switched to segment 1 before adding. The form for a common program then
        // opens on 按周.
        phone.Run("pick SegmentedControl 1");
        phone.Run("tap add.png");
        Assert.Contains("Picker SegmentedControl \"按周\"", phone.Run("tap 普通程序"));
        phone.Run("type entry_name 测试滴灌");
        phone.Run("tap 添加时间");
        phone.Run("tap 确定");
        phone.Run("tap Monday.png");
        phone.Run("type entry_maxv 2");
        phone.Run("toggle sw_rain");
        // Typing ? opens the formula choice list. Row 1 is stored as formulaId "2", as asserted
        // below.
        phone.Run("type entry_peifang ?");
        phone.Run("item peifang_listview 1");
        // Saving is refused until valve points have been chosen.
        Assert.Contains("[toast] 请添加阀门控制测点", phone.Run("tap 保存"));

        phone.Run("tap 浸泡时长设置");
        var screen = phone.Run("tap add.png");
        // The row indexes come from the screen after the add, so each CheckBox toggled is the one
        // in the row of that valve.
        phone.Run($"toggle more_point_listview[{Index(screen, "\"1号阀\"")}] CheckBox");
        phone.Run($"toggle more_point_listview[{Index(screen, "\"2号阀\"")}] CheckBox");
        phone.Run("tap Entry_Confirm");
        phone.Run("tap 批量输入");
        phone.Run("type entry_timelen 15");
        phone.Run("tap 确定");
        phone.Run("tap back.png");
        // Leaving the soaking-time page asks for confirmation, which is answered 确定.
        phone.Run("answer 确定");
        Assert.Contains("[toast] 添加成功", phone.Run("tap 保存"));
        // Single also checks that exactly one program carries the test name.
        var program = ServerHost.StoreOf(m_app.Server).Where(SfjApi.CommonPrograms, p => p.Value<string>("name") == "测试滴灌").Single();
        Assert.Equal(2, program["valvePoints"].Count());
        Assert.Equal("2", program.Value<string>("formulaId"));
        Assert.Equal(2, program.Value<int>("timingMode"));

        screen = phone.Run("pick SegmentedControl 0");
        // Both taps use the row index found on the screen from segment 0, taken once before the
        // taps.
        Assert.Contains("[toast] 修改成功", phone.Run($"tap lvw_program[{Index(screen, "测试滴灌")}] 未启用"));
        Assert.Contains("[toast] 修改成功", phone.Run($"tap lvw_program[{Index(screen, "测试滴灌")}] 执行"));
        // rainStop 1 comes from toggling sw_rain while the program was created.
        Assert.Equal(1, ServerHost.StoreOf(m_app.Server).Where(SfjApi.CommonPrograms, p => p.Value<string>("name") == "测试滴灌").Single().Value<int>("rainStop"));
        phone.Run("item lvw_program " + Index(screen, "测试滴灌"));
        phone.Run("type entry_maxv 3");
        screen = phone.Run("tap 保存");
        Assert.Contains("[toast] 程序修改成功", screen);
        // This index is taken from the screen after the edit's save, which lists the renamed row
        // anew.
        phone.Run("item lvw_program " + Index(screen, "测试滴灌"));
        phone.Run("tap 删除程序");
        screen = phone.Run("answer 是");
        Assert.Contains("[toast] 删除成功", screen);
        Assert.DoesNotContain("测试滴灌", screen);
    }

    [Fact]
    public void A_rounding_program_gets_two_groups_and_its_start_time_changes_once_stopped()
    {
        using var phone = OpenMachine();
        phone.Run("tap 程序设置");
        phone.Run("tap add.png");
        phone.Run("tap 轮灌程序");
        phone.Run("type entry_name 测试轮灌");
        phone.Run("date dpStartDate " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
        phone.Run("tap start_label");
        phone.Run("time new_timepicker 06:30");
        phone.Run("tap 确定");
        phone.Run("type entry_cycle 2");
        // Two cycles with a 60 interval are typed into the rounding form; the next line sets the
        // maximum to 2.
        phone.Run("type lbl_interval 60");
        phone.Run("type entry_maxv 2");
        phone.Run("type entry_peifang ?");
        phone.Run("item peifang_listview 0");
        Assert.Contains("[toast] 程序添加成功", phone.Run("tap 保存"));

        var screen = phone.Run("pick SegmentedControl 1");
        phone.Run("item lvw_program " + Index(screen, "测试轮灌"));
        // Each pass adds a group of 20 with one valve. The screen after the second save is the one
        // checked for both groups as TextCells.
        foreach (var (group, valve) in new[] { ("A组", "\"1号阀\""), ("B组", "\"2号阀\"") })
        {
            phone.Run("tap 添加轮灌组");
            phone.Run("type lbl_name " + group);
            phone.Run("type lbl_timelen 20");
            screen = phone.Run("tap Increase.png");
            phone.Run($"toggle more_point_listview[{Index(screen, valve)}] CheckBox");
            phone.Run("tap Entry_Confirm");
            screen = phone.Run("tap 保存");
        }
        Assert.Contains("TextCell \"A组\"", screen);
        Assert.Contains("TextCell \"B组\"", screen);

        phone.Run("tap 删除程序");
        Assert.Contains("[toast] 删除成功", phone.Run("answer 是"));

        screen = phone.Run("pick SegmentedControl 1");
        Assert.Contains("[toast] 修改成功", phone.Run($"tap lvw_program[{Index(screen, "果园轮灌")}] 执行"));
        // Tapping 执行 on the seeded program 果园轮灌 leaves its start time at 06:00 before the edit.
        Assert.Contains("Label start_label \"06:00\"", phone.Run("item lvw_program " + Index(screen, "果园轮灌")));
        phone.Run("tap start_label");
        phone.Run("time new_timepicker 07:15");
        phone.Run("tap 确定");
        Assert.Contains("[toast] 程序修改成功", phone.Run("tap 保存"));
        // The start time is stored in minutes after midnight: 07:15 is 7 × 60 + 15 = 435.
        Assert.Equal(435, ServerHost.StoreOf(m_app.Server).Get(SfjApi.RoundingPrograms, 1).Value<int>("startTime"));
    }

    [Fact]
    public void A_land_is_added_and_deleted_and_a_nameless_one_is_refused()
    {
        using var phone = OpenMachine();
        phone.Run("tap 地块分区(%)");
        phone.Run("tap add.png");
        // An empty land name is refused before anything else is checked.
        Assert.Contains("[toast] 地块名称输入有误，请重新输入", phone.Run("tap 保存"));
        phone.Run("type entry_name 测试地块");
        phone.Run("type entry_crop 番茄");
        phone.Run("type entry_area 8");
        phone.Run("type entry_dowmdamp 30");
        phone.Run("type entry_updamp 50");
        phone.Run("type entry_type 壤土");
        var screen = phone.Run("tap 添加测点");
        phone.Run($"toggle more_point_listview[{Index(screen, "\"1号阀\"")}] CheckBox");
        phone.Run("tap Entry_Confirm");
        Assert.Contains("[toast] 添加成功", phone.Run("tap 保存"));

        // The land list is reached through lbl_normalTemp, and the new land is found there by its
        // name.
        screen = phone.Run("tap lbl_normalTemp");
        screen = phone.Run("item lvw_land " + Index(screen, "测试地块"));
        Assert.Contains("Label \"1号阀\"", screen);
        Assert.Contains("Entry entry_type \"壤土\"", screen);
        phone.Run("tap 删除地块");
        Assert.Contains("[toast] 删除成功", phone.Run("answer 是"));
        Assert.DoesNotContain("测试地块", phone.Run("tap lbl_normalTemp"));
    }

    [Fact]
    public void Logs_and_alarms_by_date_and_statistics_of_the_switched_valves()
    {
        using var phone = OpenMachine();
        phone.Run("tap 运行日志");
        phone.Run("date start_day 2024-05-01");
        var screen = phone.Run("date end_day 2024-05-01");
        // A range of a single day, 2024-05-01, lists that day's run log.
        Assert.Contains("程序 东区滴灌 开始运行", screen);
        phone.Run("back");

        phone.Run("tap 实时告警");
        phone.Run("date dpStartDate 2024-05-01");
        phone.Run("date dpEndDate 2024-05-01");
        screen = phone.Run("tap 查询");
        Assert.Contains("EC过高", screen);
        // Only the alarm dated inside the range is listed.
        Assert.DoesNotContain("主管压力低", screen);
        phone.Run("date dpStartDate 2024-06-01");
        // A start date after the end date is refused with a toast instead of a query.
        Assert.Contains("[toast] 开始时间不能大于结束时间", phone.Run("tap 查询"));
        phone.Run("back");

        var store = ServerHost.StoreOf(m_app.Server);
        // The valve point is switched straight on the server, so the history page has a switched
        // valve to show.
        Assert.Equal(SetValueResult.Done, Machines.SetPoint(store, 1411, "1", out _));
        screen = phone.Run("tap 历史数据");
        Assert.Contains("Label \"1号阀\"", screen);

        phone.Run("type type_entry ?");
        phone.Run("item type_listview 1");
        phone.Run("date start_day 2024-05-01");
        screen = phone.Run("tap 查询");
        Assert.Contains("Label \"2.5(m³)\"", screen);
        // Opening the 东区滴灌 statistics row shows its run record of 1800 seconds.
        screen = phone.Run("item lv_statistic " + Index(screen, "东区滴灌"));
        Assert.StartsWith("== SFJProgramRecordPage ==", screen);
        Assert.Contains("1800(秒)", screen);
    }

    [Fact]
    public void A_trigger_is_added_switched_off_and_deleted()
    {
        using var phone = OpenMachine();
        phone.Run("tap 系统设置");
        // A seeded trigger is listed with its condition text 数值大于3.00.
        Assert.Contains("Label \"数值大于3.00\"", phone.Run("tap 触发器设置"));
        phone.Run("tap add.png");
        phone.Run("type lbl_entryName 测试触发器");
        phone.Run("tap stack_condition");
        phone.Run("item condition_listview 3");
        // With a name and condition but no device, the save is refused.
        Assert.Contains("[toast] 请选择设备", phone.Run("tap btnSave"));
        var screen = phone.Run("type device_entry_ld1 ?");
        phone.Run("item dev_listview 0");
        phone.Run("type entry_a 0.5");
        phone.Run("type alarm_entry_level ?");
        phone.Run("item condition_listview 0");
        screen = phone.Run("tap btnSave");
        Assert.Contains("[toast] 添加成功", screen);

        int index = Index(screen, "测试触发器");
        // Unticking the row's check_box saves at once and stores status 0.
        Assert.Contains("[toast] 修改成功", phone.Run($"toggle lv_trigger[{index}] check_box"));
        Assert.Equal(0, ServerHost.StoreOf(m_app.Server).Where(SfjApi.Triggers, t => t.Value<string>("name") == "测试触发器").Single().Value<int>("status"));

        phone.Run("item lv_trigger " + index);
        phone.Run("tap Renve.png");
        screen = phone.Run("answer 是");
        Assert.Contains("[toast] 删除成功", screen);
        Assert.DoesNotContain("测试触发器", screen);
    }

    [Fact]
    public void A_gateway_is_added_and_its_devices_and_valve_points_are_set()
    {
        using var phone = OpenMachine();
        phone.Run("tap 系统设置");
        phone.Run("tap 网关设置");
        phone.Run("tap add.png");
        phone.Run("type entry_name 测试网关");
        phone.Run("type entry_mac ?");
        phone.Run("item condition_listview 0");
        phone.Run("type entry_gateway_type ?");
        phone.Run("item condition_listview 0");
        phone.Run("type entry_linktype ?");
        phone.Run("item condition_listview 0");
        phone.Run("type entry_port 2");
        var screen = phone.Run("tap 保存");
        Assert.Contains("[toast] 添加成功", screen);
        // The gateway's code from the chosen option is shown in brackets after its name.
        Assert.Contains("测试网关(0100000010)", screen);

        phone.Run("item lvw_gateway " + Index(screen, "水肥机网关("));
        phone.Run("tap arrows.png");
        phone.Run("tap add.png");
        phone.Run("type device_name 测试电动阀");
        phone.Run("type device_mac 1800001499");
        screen = phone.Run("type entry_type ?");
        // The type row is picked by the index of the label 电动阀 on that choice list.
        phone.Run("item type_listview " + Index(screen, "Label \"电动阀\""));
        phone.Run("type entry_templet ?");
        phone.Run("item type_listview 0");
        screen = phone.Run("tap Entry_Confirm");
        Assert.Contains("[toast] 添加成功", screen);
        Assert.Contains("测试电动阀", screen);

        phone.Run("item lvw_devices " + Index(screen, "1号电磁阀"));
        // The edit button of the first device row opens the form where the flow after the valve is
        // set to 6.
        phone.Run("tap lvw_devices[0] ImageButton");
        phone.Run("type device_flow 6");
        screen = phone.Run("tap Entry_Confirm");
        Assert.Contains("阀后流量：6", screen);
    }

    [Fact]
    public void The_PLC_point_settings_are_saved_and_shown_again()
    {
        using var phone = OpenMachine();
        phone.Run("tap 系统设置");
        phone.Run("tap PLC点位设置");
        phone.Run("toggle CheckBox#1");
        phone.Run("type Entry 5");
        phone.Run("toggle CheckBox#9");
        Assert.Contains("[toast] 修改成功", phone.Run("tap 保存"));
        var config = ServerHost.StoreOf(m_app.Server).Where(SfjApi.Configs, c => c.Value<long>("machineId") == 14).Single();
        // Ticking the first and ninth check boxes stores flowMeter and aChannel as true for
        // machine 14.
        Assert.True(config.Value<bool>("flowMeter") && config.Value<bool>("aChannel"));

        var screen = phone.Run("tap PLC点位设置");
        // The ticked flow meter check box is followed directly by the unticked filter one.
        Assert.Contains("Label \"流量计\"\nCheckBox checked\nLabel \"过滤器\"\nCheckBox unchecked", screen);
        Assert.Contains("Entry \"5\"", screen);
    }

    [Fact]
    public async Task Records_belong_to_their_machine_and_a_nameless_or_foreign_record_is_refused()
    {
        using var http = await ClientAsync();
        // A name of only a space is rejected with HTTP 400.
        var bad = await http.PostAsync("api/mqtt/v1/water-fertilizers/14/formulas", Body("{\"Name\":\" \",\"EcValue\":1}"));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, bad.StatusCode);

        // Machine 12's formula route answers in the body with status 1 rather than an HTTP error.
        var reply = await JsonAsync(http.PostAsync("api/mqtt/v1/water-fertilizers/12/formulas", Body("{\"Name\":\"x\"}")));
        Assert.Equal(1, reply.Value<int>("status"));

        // Deleting formula 1 through machine 707 also answers status 1, and the formula is still
        // in the store.
        reply = await JsonAsync(http.DeleteAsync("api/mqtt/v1/water-fertilizers/707/formulas/1"));
        Assert.Equal(1, reply.Value<int>("status"));
        Assert.NotNull(ServerHost.StoreOf(m_app.Server).Get(SfjApi.Formulas, 1));
    }
}
