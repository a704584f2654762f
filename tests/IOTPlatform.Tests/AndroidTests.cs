/*
 * Each test drives a phone logged in or started against the shared AppFixture server and checks
 * the text lines the Android renderers print into the screen dump: `[chart]` and `[bar]` for a
 * point's history chart, and `[web]` for the web view's address and cookie. The last test calls
 * the chart helper methods directly, with no phone. Phones are disposed through `using`.
 */
using ChartUtils = IOTPlatform.Droid.Renderer.Utils;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>The Android head's renderers on the phone: the history chart's bars and the web view's address.</summary>
public class AndroidTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public AndroidTests(AppFixture app)
    {
        m_app = app;
    }

    [Fact]
    public void History_chart_draws_one_bar_a_value_at_its_time()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 设备");
        phone.Run("item lvwDevices 2");
        // The chart's no-data line shows before any date is chosen, so the chart is drawn before a
        // range exists.
        Assert.Contains("[chart] 没有数据!", phone.Run("item lvwPoints 0"));
        phone.Run("date dpStartDate 2024-04-30");
        var screen = phone.Run("date dpEndDate 2024-05-02");
        // Between 2024-04-30 and 2024-05-02 there are four readings, one bar each, in time order.
        // The `\r` characters are stripped so that the `\n` joins in the expected text match the
        // dump whatever its line endings.
        Assert.Contains("[bar] 2024-04-30 08:00:00 22.40\n  [bar] 2024-04-30 14:00:00 27.90\n  [bar] 2024-04-30 20:00:00 21.60\n  [bar] 2024-05-01 08:00:00 25.10", screen.Replace("\r", ""));
        // With start and end both on 2024-05-02, none of the four readings falls in the range, so
        // no bar is left on the screen.
        Assert.DoesNotContain("[bar]", phone.Run("date dpStartDate 2024-05-02"));
    }

    [Fact]
    public void Privacy_policy_web_view_shows_its_address_on_the_server()
    {
        using var phone = m_app.NewPhone();
        phone.Start();
        var screen = phone.Run("tap 用户协议和隐私政策");
        // `TrimEnd('/')` drops a trailing slash from the server address, so exactly one slash
        // comes before the page path the web view is expected to load.
        Assert.Contains("[web] " + ServerHost.Address(m_app.Server).TrimEnd('/') + "/PrivatePolycy", screen);
    }

    [Fact]
    public void Web_pages_after_login_carry_the_token_cookie()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tab 我的");
        phone.Run("tap 关于我们");
        // Only a logged-in phone is used here. The renderer marks a request that carries the login
        // token cookie with `(cookie token)` after the path.
        Assert.Contains("/ServiceAgree (cookie token)", phone.Run("tap 服务协议"));
    }

    [Fact]
    public void Chart_time_axis_adds_seconds_to_the_first_time_and_values_keep_two_decimals()
    {
        // The last argument is taken as seconds. For example, 3665 s is 1 h 1 min 5 s, so 08:00:00
        // becomes 09:01:05.
        Assert.Equal("2024-04-30 09:01:05", ChartUtils.AddDateMinut("2024-04-30 08:00:00", ChartUtils.dateFormat, 3665));
        // A time that does not match `dateFormat` gives an empty string, not an exception.
        Assert.Equal("", ChartUtils.AddDateMinut("2024/04/30", ChartUtils.dateFormat, 1));
        // Values are padded to two decimals: "21.6" becomes "21.60" and "0" becomes "0.00".
        Assert.Equal("21.60", ChartUtils.FormatTwoDecimal("21.6"));
        Assert.Equal("0.00", ChartUtils.FormatTwoDecimal("0"));
    }
}
