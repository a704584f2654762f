/*
 * These tests cover linkages, alarm triggers, the touch-screen PLC and the LED screens. The first
 * four play a phone opened on a row of the "我的" tab through `Me`, and check both the screen and
 * the server store. The last three call the HTTP API directly, logged in as admin, to check the
 * server's validation rules and the alarm edge behaviour. Where a test needs the phone row of a
 * stored item, it takes the item's index among the store's records sorted by id. Those tests
 * therefore rely on the list showing records in id order. `Until` is used where the list refreshes
 * after the action's own dump.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>Linkages, alarm triggers, the touch-screen PLC and the LED screens (from the "我的" tab).</summary>
public class LinksTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public LinksTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// The store is fetched from the server on each use, so every read sees the latest records.
    /// </summary>
    Store Store => ServerHost.StoreOf(m_app.Server);

    /// <summary>
    /// The row text names the entry to tap on the "我的" tab, so each test starts on its own page
    /// right after login.
    /// </summary>
    Phone Me(string row)
    {
        var phone = m_app.LoggedIn();
        phone.Run("tab 我的");
        phone.Run("tap " + row);
        return phone;
    }

    [Fact]
    public void A_linkage_is_added_with_its_points_then_disabled_changed_and_deleted()
    {
        using var phone = Me("联动控制");
        phone.Run("tap add.png");
        phone.Run("type lbl_entryName 土壤湿度灌溉");
        phone.Run("tap 触发条件");
        phone.Run("item condition_listview 1");
        // Typing into the device field opens its device list. The sixth row then fills the field
        // with the device name, its code in brackets and the point.
        phone.Run("type device_entry_ld1 x");
        Assert.Contains("PlaceholderEntry device_entry_ld1 \"果园土壤采集器[0300000013] -土壤湿度\"", phone.Run("item dev_listview 5"));
        phone.Run("type entry_a 30");
        phone.Run("type entry_b 20");
        // The add button opens the point picker, and ticking two rows gives the two link points
        // counted below.
        phone.Run("tap Increase.png");
        phone.Run("toggle more_point_listview[0] CheckBox");
        phone.Run("toggle more_point_listview[1] CheckBox");
        phone.Run("tap 确定");
        // A=30 with B=20 is refused by the A/B relation check. Raising B to 40 lets the same form
        // save.
        Assert.Contains("[toast] AB数值关系不合法", phone.Run("tap 保存"));
        phone.Run("type entry_b 40");
        Assert.Contains("[toast] 添加成功", phone.Run("tap 保存"));
        // The summary shows up only after the list refreshes, so the screen is polled. Both limits
        // are printed with two decimals.
        Assert.Contains("低于30.00开阀，高于40.00关阀", Until(phone, "低于30.00开阀"));
        var link = Store.All(LinkApi.Linkages).Single(l => l.Value<string>("name") == "土壤湿度灌溉");
        long id = Store.Id(link);
        Assert.Equal(2, Store.Where(LinkApi.LinkPoints, p => p.Value<long>("linkageId") == id).Count);

        // The row index is the linkage's place among the linkages sorted by id.
        int row = Store.All(LinkApi.Linkages).OrderBy(Store.Id).ToList().FindIndex(l => Store.Id(l) == id);
        Assert.Contains("[toast] 修改成功", phone.Run($"toggle lv_trigger[{row}] check_box"));
        // Unticking the row's box saves at once and turns `isEnabled` off for the new linkage.
        Assert.False(Store.Get(LinkApi.Linkages, id).Value<bool>("isEnabled"));

        phone.Run($"item lv_trigger {row}");
        phone.Run("type entry_a 25");
        // Pressing enter in the A field saves the new value on its own, without a save button, and
        // the store gets `param1` = 25.
        Assert.Contains("[toast] 修改成功", phone.Run("enter entry_a"));
        Assert.Equal(25, Store.Get(LinkApi.Linkages, id).Value<double>("param1"));
        Assert.Contains("[toast] 修改成功", phone.Run("toggle check_mesg"));
        // Toggling the message box saves at once and changes `alarmMode` to 3.
        Assert.Equal(3, Store.Get(LinkApi.Linkages, id).Value<int>("alarmMode"));
        phone.Run("tap lvwPoint[0] TrashBtn");
        var screen = phone.Run("answer 是");
        Assert.Contains("[toast] 删除成功", screen);
        // The confirmed delete removes the first linked point, and its pump no longer shows on the
        // page.
        Assert.DoesNotContain("1号水泵", screen);
        phone.Run("tap 删除程序");
        Assert.Contains("[toast] 删除成功", phone.Run("answer 是"));
        Assert.Null(Store.Get(LinkApi.Linkages, id));
        // Deleting the linkage also removes all of its link points from the store.
        Assert.Empty(Store.Where(LinkApi.LinkPoints, p => p.Value<long>("linkageId") == id));
    }

    [Fact]
    public void A_trigger_is_added_switched_off_and_deleted_through_the_popup()
    {
        using var phone = Me("预警设置");
        phone.Run("tap add.png");
        phone.Run("type lbl_entryName 温室温度异常");
        // Each device or point field opens its list when typed into. Here that is the second
        // device, then its first point.
        phone.Run("type one_entry_ld1 x");
        phone.Run("item dev_listview 1");
        phone.Run("type one_entry_ld2 x");
        phone.Run("item point_listview 0");
        phone.Run("tap 触发条件");
        phone.Run("item condition_listview 4");
        phone.Run("type entry_a 35");
        phone.Run("type entry_b 20");
        // Condition five uses both A and B. A=35 with B=20 is refused, and B=40 is accepted.
        Assert.Contains("[toast] AB数值关系不合法", phone.Run("tap 保存"));
        phone.Run("type entry_b 40");
        Assert.Contains("[toast] 添加成功", phone.Run("tap 保存"));
        Assert.Contains("数值大于35.00且小于40.00", Until(phone, "数值大于35.00"));
        var trigger = Store.All(LinkApi.Triggers).Single(t => t.Value<string>("name") == "温室温度异常");
        int row = Store.All(LinkApi.Triggers).OrderBy(Store.Id).ToList().FindIndex(t => Store.Id(t) == Store.Id(trigger));

        Assert.Contains("[toast] 修改成功", phone.Run($"toggle lv_trigger[{row}] check_box"));
        Assert.False(Store.Get(LinkApi.Triggers, Store.Id(trigger)).Value<bool>("enabled"));

        phone.Run($"item lv_trigger {row}");
        // Delete first opens a confirmation popup. Cancel returns to the detail page and leaves
        // the trigger stored.
        Assert.Contains("[popup] AlertViewPage", phone.Run("tap Renve.png"));
        Assert.StartsWith("== TriggerDetailPage ==", phone.Run("tap 取消"));
        Assert.NotNull(Store.Get(LinkApi.Triggers, Store.Id(trigger)));
        phone.Run("tap Renve.png");
        // Only Confirm in the popup removes the trigger from the store.
        Assert.Contains("[toast] 删除成功", phone.Run("tap Confirm"));
        Assert.Null(Store.Get(LinkApi.Triggers, Store.Id(trigger)));
    }

    [Fact]
    public void A_touch_screen_PLC_pump_is_switched_from_the_water_fertiliser_page()
    {
        using var phone = Me("水肥一体化");
        Assert.Contains("水肥触摸屏PLC", phone.Show());
        phone.Run("item lv_trigger 0");
        // The number popup refuses both non-digits and a lone minus sign with the same toast.
        Assert.Contains("[toast] 请输入有效数字", Popup(phone, "abc"));
        Assert.Contains("[toast] 请输入有效数字", Popup(phone, "-"));
        phone.Run("tap sw_jiaoban");
        // The tap writes "1" to point 5023 at once, while the page's switch turns on only when the
        // PLC's report comes back.
        Assert.Equal("1", Store.Get(Store.Points, 5023).Value<string>("value"));
        // the PLC reports its new state a moment later
        Assert.Matches("Grid sw_jiaoban \\(tap\\)\\s+Label \"搅拌泵开关\"\\s+Switch on", Until(phone, "Switch on"));
    }

    [Fact]
    public void LED_screens_are_added_set_renamed_and_given_region_points_and_an_empty_name_is_refused()
    {
        using var phone = Me("LED大屏");
        phone.Run("tap add.png");
        phone.Run("type lbl_LEDName x");
        phone.Run("type lbl_LEDName");
        phone.Run("type lbl_comCode 86000000011");
        Assert.Contains("[toast] 添加失败,名称不能为空", phone.Run("tap 保存"));
        phone.Run("type lbl_LEDName 大棚一号屏");
        phone.Run("type lbl_comCode 8600000001");
        Assert.Contains("[toast] DTU编码长度为11位", phone.Run("tap 保存"));
        phone.Run("type lbl_comCode 86000000011");
        Assert.Contains("[toast] 添加成功", phone.Run("tap 保存"));
        phone.Run("tap add.png");
        phone.Run("type lbl_LEDName 仓库屏");
        phone.Run("type lbl_comCode 86000000012");
        phone.Run("tap 保存");
        Assert.Contains("Label \"仓库屏\"", Until(phone, "Label \"仓库屏\""));
        var led = Store.All(LinkApi.Leds).Single(l => l.Value<string>("comCode") == "86000000011");
        long id = Store.Id(led);
        int row = Store.All(LinkApi.Leds).OrderBy(Store.Id).ToList().FindIndex(l => Store.Id(l) == id);

        phone.Run($"item lvwDevices {row}");
        // Moving the slider saves the brightness at once and shows its own toast.
        Assert.Contains("[toast] 亮度修改成功！", phone.Run("slide Slider 12"));
        phone.Run("tap 切换时间");
        phone.Run("type edtValue abc");
        // A switch time that is not a number raises an alert, which must be answered before
        // retyping.
        Assert.Contains("切换时间无效", phone.Run("tap 保存"));
        phone.Run("answer 确定");
        phone.Run("type edtValue 5");
        Assert.Contains("lblLEDSwitchTime \"5\"", phone.Run("tap 保存"));
        phone.Run("tap LED名称");
        phone.Run("type edtValue 大棚一号LED");
        Assert.Contains("lblDeviceName \"大棚一号LED\"", phone.Run("tap 保存"));
        led = Store.Get(LinkApi.Leds, id);
        // All three changes made on the phone are checked together in the store record of this
        // LED.
        Assert.Equal((12, 5, "大棚一号LED"), (led.Value<int>("brightness"), led.Value<int>("switchTime"), led.Value<string>("name")));

        phone.Run("tap IsCount");
        foreach (var (name, point) in new[] { ("温度", 0), ("湿度", 1) })
        {
            phone.Run("tap Increase.png");
            phone.Run("type entry_name " + name);
            phone.Run("type entry_device_name x");
            phone.Run("item lvw_devices 1");
            phone.Run("type entry_point_name x");
            phone.Run("item lvw_points " + point);
            Assert.Contains("[toast] 添加成功", phone.Run("tap add.png"));
        }
        // The region list refreshes only after the adds, so the screen is polled until it shows
        // two items.
        Assert.Contains("ListView region_listview (2 items)", Until(phone, "(2 items)"));
        var screen = phone.Run("tap region_listview[0] ImageButton");
        Assert.Contains("[toast] 删除成功", screen);
        Assert.Contains("ListView region_listview (1 items)", screen);
        var left = Store.Where(LinkApi.LedPoints, p => p.Value<long>("ledId") == id).Single();
        // Deleting the first row leaves only the second point. It keeps its name and is stored
        // with region 1.
        Assert.Equal(("湿度", 1), (left.Value<string>("name"), left.Value<int>("region")));
    }


    /// <summary>
    /// The `type 0.5m 0.5m` command opens the number popup, and the assert makes sure it is showing
    /// before a value is typed. The screen after Confirm is returned for the caller to check.
    /// </summary>
    static string Popup(Phone phone, string value)
    {
        Assert.Contains("Entry_Number", phone.Run("type 0.5m 0.5m"));
        phone.Run("type Entry_Number " + value);
        return phone.Run("tap Entry_Confirm");
    }

    // ---- the rules the pages rest on, asked of the server directly ----

    async Task<HttpClient> ClientAsync()
    {
        var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        var client = Store.All(Store.Clients)[0];
        var login = await http.PostAsync("api/user/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = "admin", ["password"] = "123456", ["grant_type"] = "password",
            ["client_id"] = client.Value<string>("clientId"), ["client_secret"] = client.Value<string>("clientSecret"),
        }));
        var token = JObject.Parse(await login.Content.ReadAsStringAsync()).Value<string>("access_token");
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http;
    }

    static async Task<JObject> JsonAsync(Task<HttpResponseMessage> call) => JObject.Parse(await (await call).Content.ReadAsStringAsync());

    static MultipartFormDataContent Form(params (string, string)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        return form;
    }

    /// <summary>
    /// This builds a trigger form on device 11 with the given name, point and condition. Every
    /// other field is fixed, and no linked action is set.
    /// </summary>
    static (string, string)[] Trigger(string name, string pointId, string cdtn) =>
    [
        ("name", name), ("deviceId", "11"), ("pointId", pointId), ("cdtn", cdtn), ("param1", "0"), ("param2", "0"),
        ("store", "true"), ("almMode", "1"), ("enabled", "true"), ("almCtt", "水泵已开启"), ("rsmCtt", "正常"),
        ("link", "false"), ("linkPointId", "0"), ("linkValue", "0"),
    ];

    [Fact]
    public async Task A_trigger_whose_condition_starts_to_hold_makes_one_alarm_and_bad_triggers_are_refused()
    {
        using var http = await ClientAsync();
        // Point 101 with condition "1" is accepted, and status 0 marks the success.
        Assert.Equal(0, (await JsonAsync(http.PostAsync("api/v1/triggers", Form(Trigger("水泵开启报警", "101", "1")))))["status"]);
        // Under device 11, point 201 is refused with the point-missing message.
        Assert.Equal("数据点不存在", (await JsonAsync(http.PostAsync("api/v1/triggers", Form(Trigger("错点", "201", "1")))))["msg"]);
        // Condition "9" is refused as an invalid condition.
        Assert.Equal("触发条件无效", (await JsonAsync(http.PostAsync("api/v1/triggers", Form(Trigger("错条件", "101", "9")))))["msg"]);

        int before = Store.Where(DetailApi.Alarms, a => a.Value<string>("name") == "水泵开启报警").Count;
        // Each value is written to the store and then passed to `PointChangedAsync`, as a machine
        // report would be.
        foreach (var value in new[] { "1", "1", "0", "1" })
        {
            Assert.Equal(SetValueResult.Done, Machines.SetPoint(Store, 101, value, out var point));
            await LinkApi.PointChangedAsync(Store, ServerHost.PushOf(m_app.Server), point);
        }
        // Two alarms come from the two times the condition starts to hold: the first "1", and the
        // "1" after the "0". The repeated "1" adds none.
        Assert.Equal(before + 2, Store.Where(DetailApi.Alarms, a => a.Value<string>("name") == "水泵开启报警").Count);
    }

    [Fact]
    public async Task An_LED_code_is_unique_and_region_points_stay_within_the_screen_regions()
    {
        using var http = await ClientAsync();
        (string, string)[] led =
        [
            ("name", "东门屏"), ("comCode", "86000000099"), ("switchTime", "2"), ("protocol", "Led"), ("regionCount", "2"), ("screenCount", "4"),
            ("nameColor", "1"), ("fontColor", "1"), ("showName", "true"), ("showTime", "true"), ("model", "Color1"),
        ];
        Assert.Equal(0, (await JsonAsync(http.PostAsync("api/v1/leds", Form(led))))["status"]);
        // The same form posted again is refused on its comCode, so an LED code can be stored only
        // once.
        Assert.Equal("编码已存在", (await JsonAsync(http.PostAsync("api/v1/leds", Form(led))))["msg"]);
        long id = Store.Id(Store.All(LinkApi.Leds).Single(l => l.Value<string>("comCode") == "86000000099"));
        // The group-path filter is sent escaped in the query string, and the new LED is among its
        // results.
        var page = await JsonAsync(http.GetAsync("api/v1/leds/page?pageindex=1&pagesize=100&where=" + Uri.EscapeDataString("grouppath like'/4/%'")));
        Assert.Contains(page["result"], l => l.Value<long>("id") == id);

        StringContent Point(long pointId) => new($"{{\"name\":\"温度\",\"pointId\":{pointId}}}", System.Text.Encoding.UTF8, "application/json");
        // The LED was made with `regionCount` 2, so region 3 is refused while regions 1 and 2 are
        // accepted.
        Assert.Equal("区域不存在", (await JsonAsync(http.PostAsync($"api/v1/leds/{id}/regions/3/points", Point(201))))["msg"]);
        // An unknown point id is refused even in an existing region.
        Assert.Equal("测点不存在", (await JsonAsync(http.PostAsync($"api/v1/leds/{id}/regions/1/points", Point(99999))))["msg"]);
        Assert.Equal(0, (await JsonAsync(http.PostAsync($"api/v1/leds/{id}/regions/2/points", Point(201))))["status"]);
        var points = await JsonAsync(http.GetAsync($"api/v1/leds/{id}/regions/2/points"));
        // Listing a region's points adds the name of the point's device to each entry.
        Assert.Equal("温室环境采集器", points["result"].Single().Value<string>("deviceName"));
    }

    [Fact]
    public async Task A_linkage_needs_a_name_a_known_point_and_linked_points()
    {
        using var http = await ClientAsync();
        async Task<string> Post(string body) =>
            (await JsonAsync(http.PostAsync("api/link/v1/linkages", new StringContent(body, System.Text.Encoding.UTF8, "application/json"))))
            .Value<string>("msg");
        // A name of only a space is refused as empty before the points are checked.
        Assert.Equal("名称不能为空", await Post("{\"name\":\" \",\"pointId\":201,\"linkPoints\":[{\"pointId\":101}]}"));
        Assert.Equal("触发测点不存在", await Post("{\"name\":\"a\",\"pointId\":99999,\"linkPoints\":[{\"pointId\":101}]}"));
        // An empty `linkPoints` array is refused.
        Assert.Equal("请选择联动设备", await Post("{\"name\":\"a\",\"pointId\":201,\"linkPoints\":[]}"));
        // Deleting an id that does not exist returns a message in the JSON body, not an HTTP
        // error.
        Assert.Equal("联动控制不存在", (await JsonAsync(http.DeleteAsync("api/link/v1/linkages/99999"))).Value<string>("msg"));
    }
}
