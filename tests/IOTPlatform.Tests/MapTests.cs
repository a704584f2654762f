using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The map tab (devices and lands as markers), adding, searching, renaming and deleting lands.</summary>
public class MapTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public MapTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// The store is read on each use, so assertions see the server's current records.
    /// </summary>
    Store Store => ServerHost.StoreOf(m_app.Server);

    [Fact]
    public void Map_tab_shows_the_groups_devices_and_lands_as_markers()
    {
        using var phone = m_app.LoggedIn();
        var screen = phone.Run("tab 地图");
        Assert.Contains("CustomMapView main_mapView", screen);
        Assert.Contains("[marker] 果园北区 (", screen);
        Assert.Contains("[marker] 温室开关控制器 (39.90460,116.40810)", screen);
        Assert.Contains("[polygon] 4 points", screen);

        screen = phone.Run("tap 设备类型");
        Assert.Contains("ListView dev_pop_devtype (6 items)", screen);
        Assert.Contains("[marker] 温室环境采集器", phone.Run("tap 传感器"));

        Assert.Contains("[marker] 温室开关控制器 (39.90460,116.40810) [info]", phone.Run("tap 温室开关控制器"));
        Assert.Contains("Label lblTitle \"温室开关控制器\"", phone.Run("tap 温室开关控制器"));
        phone.Run("back");
        phone.Run("tap 果园北区");
        Assert.StartsWith("== LandsInfoPage ==", phone.Run("tap 地块信息"));
    }

    [Fact]
    public async Task A_land_being_watered_turns_green_on_the_map()
    {
        using var phone = m_app.LoggedIn();
        // The highlight colour must be absent before the push, or the later assertion would prove
        // nothing.
        Assert.DoesNotContain("#7F4C8706", phone.Run("tab 地图"));
        await ServerHost.PushOf(m_app.Server).LandWaterChangedAsync(new JObject { ["id"] = 2, ["waterStatus"] = 1 });
        // Gives the pushed change time to reach the phone before the screen is read again.
        Thread.Sleep(500);
        Assert.Contains("[polygon] 4 points #7F4C8706", phone.Run("show"));
    }

    [Fact]
    public void A_land_drawn_from_three_gps_fixes_is_added_and_an_empty_name_is_refused()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tab 地图");
        phone.Run("tap 挂载土地");
        // Completing with no recorded points is refused.
        Assert.Contains("[toast] 请添加区域", phone.Run("tap Complete.png"));
        foreach (var fix in new[] { "39.9060 116.4100", "39.9060 116.4110", "39.9068 116.4110" })
        {
            phone.Run("gps " + fix);
            phone.Run("tap Increase.png");
        }
        var screen = phone.Show();
        Assert.Contains("ListView lvwData (3 items)", screen);
        Assert.Contains("Label \"39.9068\"", screen);

        phone.Run("tap Complete.png");
        phone.Run("type lbllandName 临时");
        // The name is typed and then cleared, so the save meets an emptied field rather than an
        // untouched one.
        phone.Run("type lbllandName");
        phone.Run("type lblcrop 玉米");
        phone.Run("type lblarea 8");
        phone.Run("type lblsoilType 黏土");
        screen = phone.Run("tap 保存");
        Assert.Contains("[toast] 参数无效", screen);
        Assert.StartsWith("== AddLandsInfoPage ==", screen);

        phone.Run("type lbllandName 玉米试验田");
        screen = phone.Run("tap 保存");
        Assert.Contains("[toast] 添加成功", screen);
        Assert.Contains("[marker] 玉米试验田 (", screen);
        var land = Store.All(MapApi.Lands).Single(l => l.Value<string>("name") == "玉米试验田");
        Assert.Equal(4, land.Value<long>("groupId"));
        // Each fix's two numbers are stored in reverse order with trailing zeros dropped, so
        // "39.9060 116.4100" becomes [116.41,39.906]. Three fixes give three pairs, and the first
        // is not repeated at the end.
        Assert.Equal("[[116.41,39.906],[116.411,39.906],[116.411,39.9068]]", land.Value<string>("region"));
    }

    [Fact]
    public void A_land_is_found_by_name_renamed_and_deleted()
    {
        // The land is added straight to the server before login, so the search finds it without
        // the phone creating it.
        var id = Store.Add(MapApi.Lands, new JObject
        {
            ["name"] = "西坡茶园", ["crop"] = "茶", ["region"] = "[[116.40,39.90],[116.41,39.90],[116.41,39.91]]",
            ["area"] = 5, ["altitude"] = 60, ["soilType"] = "红壤", ["waterType"] = "滴灌", ["groupId"] = 2, ["waterStatus"] = 0,
        }).Value<long>("id");
        using var phone = m_app.LoggedIn();
        phone.Run("tab 地图");
        phone.Run("tap search.png");
        Assert.Contains("Label \"西坡茶园\"", phone.Run("type entContent 西坡"));
        phone.Run("item lvwDevices 0");
        phone.Run("tap stack_name");
        // No text after the name clears edtValue, so the save meets an empty value.
        phone.Run("type edtValue");
        Assert.Contains("[alert]  | 请输入信息 | 确定", phone.Run("tap 保存"));
        phone.Run("answer 确定");
        phone.Run("type edtValue 西坡新茶园");
        var screen = phone.Run("tap 保存");
        Assert.StartsWith("== LandsInfoPage ==", screen);
        Assert.Contains("Label \"西坡新茶园\"", screen);
        Assert.Equal("西坡新茶园", Store.Get(MapApi.Lands, id).Value<string>("name"));

        Assert.Contains("是否要删除地块?", phone.Run("tap Renve.png"));
        screen = phone.Run("answer 是");
        Assert.StartsWith("== MapLandSearchPage ==", screen);
        Assert.Null(Store.Get(MapApi.Lands, id));
        // Back on the search page, the deleted land must no longer be listed.
        Assert.DoesNotContain("西坡新茶园", phone.Run("back"));
    }

    [Fact]
    public async Task Server_refuses_bad_lands_and_a_guest_cannot_delete_one()
    {
        using var http = await ClientAsync("admin");
        // A region of only two points is refused with 400.
        var tooFew = await http.PostAsync("api/v1/lands", Form(("name", "两点地"), ("crop", "麦"), ("region", "[[116.4,39.9],[116.5,39.9]]"),
            ("area", "1"), ("altitude", "10"), ("soilType", "壤土"), ("waterType", ""), ("groupId", "2")));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, tooFew.StatusCode);
        // A non-numeric area is refused with 400.
        var badArea = await http.PutAsync("api/v1/lands/2/area", Form(("area", "很大")));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, badArea.StatusCode);

        using var guest = await ClientAsync("guest");
        // Only the message is checked; the land must still exist afterwards.
        var denied = JObject.Parse(await (await guest.DeleteAsync("api/v1/lands/2")).Content.ReadAsStringAsync());
        Assert.Equal("您无权限进行此操作", denied.Value<string>("msg"));
        Assert.NotNull(Store.Get(MapApi.Lands, 2));
    }

    /// <summary>
    /// Logs in with a password grant using the first stored client; every account here uses 123456.
    /// The returned client sends the bearer token on every request.
    /// </summary>
    async Task<HttpClient> ClientAsync(string account)
    {
        var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        var client = Store.All(Store.Clients)[0];
        var login = await http.PostAsync("api/user/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = account, ["password"] = "123456", ["grant_type"] = "password",
            ["client_id"] = client.Value<string>("clientId"), ["client_secret"] = client.Value<string>("clientSecret"),
        }));
        var token = JObject.Parse(await login.Content.ReadAsStringAsync()).Value<string>("access_token");
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http;
    }

    /// <summary>
    /// Each field becomes a string part named after it.
    /// </summary>
    static MultipartFormDataContent Form(params (string, string)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        return form;
    }
}
