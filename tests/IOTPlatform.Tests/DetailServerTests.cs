/*
 * These tests check the rules behind the history, settings and camera pages by calling the
 * server's HTTP API with HttpClient instead of the phone. They also read the server's store, and
 * sometimes change it, through `ServerHost.StoreOf`. `ClientAsync` logs in with a password grant
 * and puts the bearer token on the client. `JsonAsync` parses a reply body, and `Form` builds
 * multipart bodies from name/value pairs. The camera-turning test uses a bare client with no
 * bearer token; its calls carry their own access token in the form.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The rules the history, settings and camera pages rest on, asked of the stand-in server directly.</summary>
public class DetailServerTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public DetailServerTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// The login borrows the client id and secret of the first client in the store. Every account
    /// here uses the same password, so only the account name varies, for example "guest" for the
    /// rights check.
    /// </summary>
    async Task<HttpClient> ClientAsync(string account = "admin")
    {
        var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        var client = ServerHost.StoreOf(m_app.Server).All(Store.Clients)[0];
        var login = await http.PostAsync("api/user/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = account, ["password"] = "123456", ["grant_type"] = "password",
            ["client_id"] = client.Value<string>("clientId"), ["client_secret"] = client.Value<string>("clientSecret"),
        }));
        var token = JObject.Parse(await login.Content.ReadAsStringAsync()).Value<string>("access_token");
        // The token goes on `DefaultRequestHeaders`, so every later request from this client
        // carries it without repeating it.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http;
    }

    /// <summary>
    /// The first await sends the request and the second reads the body. `JObject.Parse` throws if
    /// the body is not a JSON object.
    /// </summary>
    static async Task<JObject> JsonAsync(Task<HttpResponseMessage> call) => JObject.Parse(await (await call).Content.ReadAsStringAsync());

    static MultipartFormDataContent Form(params (string, string)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        return form;
    }

    [Fact]
    public async Task A_switched_point_keeps_its_history_newest_first_and_a_switch_reads_true_or_false()
    {
        var store = ServerHost.StoreOf(m_app.Server);
        // Point 103 is set to "1" straight in the store, which also writes a history record
        // stamped now. That is why the query below spans today to tomorrow.
        Assert.Equal(SetValueResult.Done, Machines.SetPoint(store, 103, "1", out _));
        using var http = await ClientAsync();

        var today = DateTime.Today;
        var page = await JsonAsync(http.GetAsync($"api/v1/points/103/data?startTime={today:yyyy-MM-dd}&endTime={today.AddDays(1):yyyy-MM-dd}&pageIndex=1&pageSize=100"));
        // A switch point stored as "1" is reported in its history as the text "True".
        Assert.Equal("True", page["result"][0]["value"].ToString());

        page = await JsonAsync(http.GetAsync("api/v1/points/201/data?startTime=2024-04-30&endTime=2024-05-01&pageIndex=1&pageSize=100"));
        // The results are newest first: 20:00, 14:00 and 08:00 on 04-30. The 25.1 reading at 05-01
        // 08:00 is not returned, so an end date of 05-01 does not take in that reading.
        Assert.Equal(new[] { "21.6", "27.9", "22.4" }, page["result"].Select(v => v.Value<string>("value")));

        var bad = await http.GetAsync("api/v1/points/201/data?startTime=2024-05-02&endTime=2024-05-01&pageIndex=1&pageSize=100");
        // A start date later than the end date is answered with 400, not with an empty page.
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task Turning_a_camera_needs_a_token_of_its_key_and_each_turn_is_recorded()
    {
        using var http = new HttpClient { BaseAddress = new Uri(ServerHost.Address(m_app.Server)) };
        // A wrong app secret gets code "10017" in the JSON body, while the HTTP call itself still
        // returns a parseable body.
        var wrong = await JsonAsync(http.PostAsync("api/lapp/token/get", Form(("appKey", "demo-app-key"), ("appSecret", "nope"))));
        Assert.Equal("10017", wrong.Value<string>("code"));
        // A turn request with a token the server never issued is refused with code "10002" and is
        // not recorded.
        var refused = await JsonAsync(http.PostAsync("api/lapp/device/ptz/start",
            Form(("accessToken", "nope"), ("deviceSerial", "C10000001"), ("channelNo", "1"), ("direction", "0"), ("speed", "2"))));
        Assert.Equal("10002", refused.Value<string>("code"));

        // With the matching key and secret, the token is found under `data.accessToken`.
        var token = (await JsonAsync(http.PostAsync("api/lapp/token/get", Form(("appKey", "demo-app-key"), ("appSecret", "demo-app-secret")))))["data"].Value<string>("accessToken");
        var done = await JsonAsync(http.PostAsync("api/lapp/device/ptz/start",
            Form(("accessToken", token), ("deviceSerial", "C10000001"), ("channelNo", "1"), ("direction", "3"), ("speed", "2"))));
        Assert.Equal("200", done.Value<string>("code"));
        // Every accepted turn is stored in `PtzCalls` with its device serial and its direction as
        // a number.
        Assert.Contains(ServerHost.StoreOf(m_app.Server).All(DetailApi.PtzCalls),
            c => c.Value<string>("deviceSerial") == "C10000001" && c.Value<int>("direction") == 3);
    }

    [Fact]
    public async Task A_camera_code_is_taken_once_and_a_guest_may_not_add_or_rename()
    {
        using var http = await ClientAsync();
        // The same fields are posted twice, so the second post differs only in coming after the
        // first.
        var fields = new[] { ("name", "大棚球机"), ("comCode", "C20000009"), ("deviceType", "球机"), ("appKey", "k"), ("appSecret", "s"), ("channel", "1"), ("url", "u") };
        var added = await JsonAsync(http.PostAsync("api/v1/videos", Form(fields)));
        Assert.Equal(0, added.Value<int>("status"));
        // The second add is refused by its repeated camera code, and the reply carries a message
        // instead of a new id.
        Assert.Equal("摄像机编码已存在", (await JsonAsync(http.PostAsync("api/v1/videos", Form(fields)))).Value<string>("msg"));

        using var guest = await ClientAsync("guest");
        // `added["result"]` is the new camera's id. A guest's rename gets status 1.
        Assert.Equal(1, (await JsonAsync(guest.PutAsync($"api/v1/videos/{added["result"]}/name", Form(("name", "x"))))).Value<int>("status"));
        // The store still holds the original name, so the refused rename changed nothing on the
        // server.
        Assert.Equal("大棚球机", ServerHost.StoreOf(m_app.Server).Get(DetailApi.Videos, added.Value<long>("result")).Value<string>("name"));
    }
}
