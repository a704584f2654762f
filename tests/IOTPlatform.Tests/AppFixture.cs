using Microsoft.AspNetCore.Builder;
using StubDevice;
using StubServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IOTPlatform.Tests;

/// <summary>The stand-in server on a free loopback port; each test gets a new phone pointed at it.</summary>
public sealed class AppFixture : IDisposable
{
    public WebApplication Server { get; }

    public AppFixture()
    {
        Server = ServerHost.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("IOTPLATFORM_SERVER", ServerHost.Address(Server));
    }

    /// <summary>A phone with its own data folder (pass the same folder to start the app again on the same phone).</summary>
    public Phone NewPhone(string dataDir = null)
    {
        dataDir ??= Path.Combine(Path.GetTempPath(), "iotplatform-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("IOTPLATFORM_DEVICE_DIR", dataDir);
        return new Phone();
    }

    /// <summary>Starts a phone and logs in (consenting to the privacy policy first).</summary>
    public Phone LoggedIn(string account = "admin", string password = "123456")
    {
        var phone = NewPhone();
        phone.Start();
        phone.Run("tap 用户协议和隐私政策");
        phone.Run("tap 我同意");
        phone.Run("type entAccount " + account);
        phone.Run("type entPassword " + password);
        phone.Run("tap 登录");
        return phone;
    }

    public void Dispose()
    {
        Server.StopAsync().GetAwaiter().GetResult();
    }
}
