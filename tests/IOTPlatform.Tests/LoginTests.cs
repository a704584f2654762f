/*
 * Drives the login page through a scripted phone from the shared AppFixture and checks the screen
 * text after each step. Phone.Run sends one command line and returns the new screen dump, so
 * assertions match substrings such as the [alert], [toast] and [tabs] lines. Each test disposes
 * its phone with using. The last test gives two phones in turn the same fresh data directory, so
 * the second start can use what the first one saved.
 */
using Iiot.Api;
using StubServer;

namespace IOTPlatform.Tests;

/// <summary>
/// IClassFixture gives every test in this class one shared AppFixture, so changes a test makes to
/// the server's store are still there for later tests.
/// </summary>
public class LoginTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public LoginTests(AppFixture app)
    {
        m_app = app;
    }

    [Fact]
    public void App_starts_on_the_login_page_and_an_empty_account_is_refused()
    {
        using var phone = m_app.NewPhone();
        var screen = phone.Start();
        Assert.StartsWith("== 登录界面 ==", screen);
        Assert.Contains("CustomEntry entAccount", screen);

        // Tapping 登录 with an empty account gives an alert rather than leaving the page.
        screen = phone.Run("tap 登录");
        Assert.Contains("[alert]  | 请输入用户名 | 确定", screen);
    }

    [Fact]
    public void Empty_password_and_unconsented_policy_are_refused_before_any_call()
    {
        using var phone = m_app.NewPhone();
        phone.Start();
        phone.Run("type entAccount admin");
        Assert.Contains("请输入密码", phone.Run("tap 登录"));
        // Closes the empty-password alert so the next commands reach the page.
        phone.Run("answer 确定");

        phone.Run("type entPassword 123456");
        var screen = phone.Run("tap 登录");
        Assert.Contains("[toast] 请确认用户协议和隐私政策是否已同意", screen);
        // With the policy not agreed, the toast shows and the app stays on the login page.
        Assert.StartsWith("== 登录界面 ==", screen);
    }

    [Fact]
    public void Wrong_password_is_refused()
    {
        using var phone = m_app.LoggedIn(password: "654321");
        var screen = phone.Show();
        Assert.StartsWith("== 登录界面 ==", screen);
        Assert.Contains("[alert]  | 账号或密码错误 | 确定", screen);
    }

    [Fact]
    public async Task Login_opens_the_main_page_connects_the_hub_and_remembers_the_password()
    {
        // A unique temporary directory per run; both phones below get the same path, so settings
        // stored by the first are read by the second.
        var dataDir = Path.Combine(Path.GetTempPath(), "iotplatform-test-" + Guid.NewGuid().ToString("N"));
        using (var phone = m_app.NewPhone(dataDir))
        {
            phone.Start();
            phone.Run("tap 用户协议和隐私政策");
            // After 我同意 the agreement text must be gone from the screen.
            Assert.DoesNotContain("用户协议和隐私政策", phone.Run("tap 我同意"));
            phone.Run("type entAccount admin");
            phone.Run("type entPassword 123456");
            phone.Run("toggle chkRememberPassword");
            Assert.Contains("[tabs] *首页*", phone.Run("tap 登录"));

            // the hub is up: a switch goes through SetValue and changes the point on the server
            int status = -10;
            // Retries while the call returns -10, at most 50 times with 100 ms waits (about five
            // seconds), and stops on the first other status.
            for (int i = 0; i < 50 && status == -10; i++)
            {
                status = (await ApiClient.GetInstance().SetPointValueAsync(101, "1")).Status;
                if (status == -10) await Task.Delay(100);
            }
            Assert.Equal(0, status);
            // Reads point 101 straight from the server's store to confirm the write reached it.
            Assert.Equal("1", ServerHost.StoreOf(m_app.Server).Get("points", 101)["value"].ToString());
        }

        // the next start fills the account and password and logs in again
        using (var phone = m_app.NewPhone(dataDir))
        {
            // Nothing is typed: Start alone reaches the main tab because the first phone ticked
            // chkRememberPassword under the same dataDir.
            Assert.Contains("[tabs] *首页*", phone.Start());
        }
    }
}
