/*
 * Tests the device-type pages opened from Home on the phone, and checks some server rules directly
 * over HTTP. OpenType finds a type's position in a Home collection by searching the screen dump,
 * then taps it. Item cuts the dump down to one list row, so an assertion cannot match text from a
 * neighbouring row. The switch and quantity tests check the server store right after each tap,
 * then call WaitFor until the row changes on screen. The HTTP test logs in with the password grant
 * and calls the REST routes as a Bearer client.
 */
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The device-type pages opened from Home, played on the phone, and the server rules they rest on.</summary>
public class TypeTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public TypeTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>Opens the type named <paramref name="type"/> from Home's control or collection list.</summary>
    static string OpenType(Phone phone, string list, string type)
    {
        var screen = phone.Show();
        // Cuts the dump at the named CollectionView, so a label with the same text in an earlier
        // list is not matched; if the list is missing, IndexOf returns -1 and Substring throws.
        var block = screen.Substring(screen.IndexOf("CollectionView " + list, StringComparison.Ordinal));
        // Matches a row marker such as "[2]" followed on the next line by the type's label; group
        // 1 is the index, so this case sends "item kzl_type 2". Regex.Escape keeps characters in
        // the type name from acting as pattern syntax.
        var match = Regex.Match(block, @"\[(\d+)\]\s*\n\s*Label """ + Regex.Escape(type) + @"""");
        Assert.True(match.Success, type + " is not on Home");
        return phone.Run($"item {list} {match.Groups[1].Value}");
    }

    /// <summary>The screen lines of the n-th list item.</summary>
    static string Item(string screen, int n)
    {
        // For n = 0 this takes the text from "[0]" up to "[1]"; for the last row, where no "[n+1]"
        // follows, it takes everything to the end of the screen.
        var start = screen.IndexOf($"[{n}]", StringComparison.Ordinal);
        var end = screen.IndexOf($"[{n + 1}]", start, StringComparison.Ordinal);
        return end < 0 ? screen.Substring(start) : screen.Substring(start, end - start);
    }


    [Fact]
    public void A_two_way_controller_and_a_valve_controller_switch_a_point_and_an_offline_device_is_refused()
    {
        var store = ServerHost.StoreOf(m_app.Server);
        using var phone = m_app.LoggedIn();
        var screen = OpenType(phone, "kzl_type", "两路控制器");
        Assert.Contains("Label lblTitle \"两路控制器\"", screen);
        Assert.Contains("ListView lvwPoints (2 items)", screen);
        Assert.Matches(@"Switch off[\s\S]*Switch on", Item(screen, 0));

        phone.Run("tap lvwPoints[0] Switch");
        // The tap writes 1 to point 60601 at once, while the switch on screen may update later,
        // hence the WaitFor.
        Assert.Equal("1", store.Get(Store.Points, 60601).Value<string>("value"));
        screen = WaitFor(phone, s => !Item(s, 0).Contains("Switch off"));
        Assert.DoesNotContain("Switch off", Item(screen, 0));

        screen = phone.Run("tap lvwPoints[1] Switch");
        // The second point's device is offline, so the tap gives an alert and the stored value
        // stays 0.
        Assert.Contains("[alert]  | 设备离线，禁止操作 | 确定", screen);
        Assert.Equal("0", store.Get(Store.Points, 60701).Value<string>("value"));

        phone.Run("answer 确定");
        phone.Run("back");
        OpenType(phone, "kzl_type", "阀门控制器");
        phone.Run("tap lvwPoints[0] Switch");
        Assert.Equal("1", store.Get(Store.Points, 62401).Value<string>("value"));
        // Also waits for the ActivityIndicator to stop before the row is checked.
        screen = WaitFor(phone, s => Item(s, 0).Contains("Switch on") && !s.Contains("ActivityIndicator running"));
        Assert.Contains("Switch on", Item(screen, 0));
    }

    [Fact]
    public void A_quantity_controller_refuses_a_bad_amount_and_takes_a_good_one()
    {
        var store = ServerHost.StoreOf(m_app.Server);
        using var phone = m_app.LoggedIn();
        var screen = OpenType(phone, "kzl_type", "定量控制器");
        Assert.Contains("ListView lvwPoints (2 items)", screen);

        phone.Run("tap lvwPoints[0] 标准模式");
        phone.Run("type entry_dl 5000");
        // 5000 is outside 0.1 to 1000, so it is refused and no autoTask is stored on device 626.
        Assert.Contains("[toast] 定量值输入有误，请输入0.1~1000", phone.Run("tap 确定"));
        Assert.Null(store.Get(Store.Devices, 626)["autoTask"]);

        phone.Run("tap lvwPoints[0] 标准模式");
        phone.Run("type entry_dl 5.5");
        phone.Run("tap 确定");
        var task = store.Get(Store.Devices, 626)["autoTask"];
        // An accepted amount stores an autoTask with status 1 and param1 5.5. Row 0 switches to
        // 定量模式 showing 5.5m³, while row 1 stays in 标准模式.
        Assert.Equal(1, task.Value<int>("status"));
        Assert.Equal(5.5, task.Value<double>("param1"));
        screen = WaitFor(phone, s => Item(s, 0).Contains("5.5m³"));
        Assert.Contains("Label \"定量模式\"", Item(screen, 0));
        Assert.Contains("Label \"5.5m³\"", Item(screen, 0));
        Assert.Contains("Label \"标准模式\"", Item(screen, 1));
    }

    [Fact]
    public async Task Device_points_come_one_row_a_point_grouped_by_device_and_a_task_needs_numbers()
    {
        // Calls the server directly and bypasses the phone.
        using var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        var client = ServerHost.StoreOf(m_app.Server).All(Store.Clients)[0];
        // Password-grant login using the credentials of the first stored client; the returned
        // access_token becomes the Bearer header.
        var login = await http.PostAsync("api/user/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = "admin", ["password"] = "123456", ["grant_type"] = "password",
            ["client_id"] = client.Value<string>("clientId"), ["client_secret"] = client.Value<string>("clientSecret"),
        }));
        var token = JObject.Parse(await login.Content.ReadAsStringAsync()).Value<string>("access_token");
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

        var rows = (JArray)JObject.Parse(await http.GetStringAsync("api/v1/device-types/53/device-points"))["result"];
        // The route returns one row per point, with id holding the device id, so devices 628 and
        // 629 each appear five times, in order.
        Assert.Equal(new[] { 628, 628, 628, 628, 628, 629, 629, 629, 629, 629 }, rows.Select(r => r.Value<int>("id")));
        Assert.Equal(new[] { 62801, 62802, 62803, 62804, 62805 }, rows.Take(5).Select(r => r.Value<int>("pointId")));
        Assert.Equal("果园墒情灌溉", rows[4].Value<string>("name"));
        Assert.Equal("60", rows[4].Value<string>("value"));

        var value = JObject.Parse(await http.GetStringAsync("api/v1/points/62802/value"));
        // The point's value comes back as the string "35.0".
        Assert.Equal("35.0", value.Value<string>("result"));

        var form = new MultipartFormDataContent
        {
            { new StringContent("1"), "status" }, { new StringContent("低"), "param1" },
            { new StringContent("60"), "param2" }, { new StringContent("0"), "param3" },
        };
        // A non-numeric param1 gets 400 BadRequest, and device 629 keeps no autoTask.
        var bad = await http.PutAsync("api/v1/devices/629/tz-device/auto-task", form);
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Null(ServerHost.StoreOf(m_app.Server).Get(Store.Devices, 629)["autoTask"]);
    }
}
