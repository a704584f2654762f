using Microsoft.AspNetCore.Builder;
using StubDevice;
using StubServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IOTPlatform.Tests;

/// <summary>
/// The stand-in server, freshly seeded for each test class, on one free loopback port for the whole run
/// (the app keeps the addresses it has read); each test gets a new phone pointed at it.
/// </summary>
public sealed class AppFixture : IDisposable
{
    /// <summary>
    /// Static, so it outlives each fixture. It starts at 0, which lets the first server take any
    /// free port. Later fixtures bind that same port, because the app keeps the address it read
    /// first.
    /// </summary>
    static int s_port;

    public WebApplication Server { get; }

    public AppFixture()
    {
        Server = ServerHost.StartAsync("http://127.0.0.1:" + s_port).GetAwaiter().GetResult();
        s_port = new Uri(ServerHost.Address(Server)).Port;
        // The variable is process-wide, so tests must not run in parallel (see the assembly
        // attribute).
        Environment.SetEnvironmentVariable("IOTPLATFORM_SERVER", ServerHost.Address(Server));
    }

    /// <summary>Shows the screen until it passes <paramref name="test"/> (a machine reports back, a page reloads), at most ~10 s.</summary>
    public static string WaitFor(Phone phone, Func<string, bool> test)
    {
        var screen = phone.Show();
        // 100 tries of 100 ms, about 10 s. The last screen is returned even if the test never
        // passes, so the caller's assertion shows what was on screen.
        for (int i = 0; i < 100 && !test(screen); i++)
        {
            Thread.Sleep(100);
            screen = phone.Show();
        }
        return screen;
    }

    public static string Until(Phone phone, string text) => WaitFor(phone, s => s.Contains(text));

    /// <summary>A phone with its own data folder (pass the same folder to start the app again on the same phone).</summary>
    public Phone NewPhone(string dataDir = null)
    {
        // A new folder per call, so each phone starts with no saved data unless a folder is passed
        // in.
        dataDir ??= Path.Combine(Path.GetTempPath(), "iotplatform-test-" + Guid.NewGuid().ToString("N"));
        // Set before the Phone is created. Each call overwrites it for the whole process.
        Environment.SetEnvironmentVariable("IOTPLATFORM_DEVICE_DIR", dataDir);
        return new Phone();
    }

    /// <summary>Starts a phone and logs in (consenting to the privacy policy first).</summary>
    public Phone LoggedIn(string account = "admin", string password = "123456")
    {
        var phone = NewPhone();
        phone.Start();
        // Consent comes before the account fields are filled in.
        phone.Run("tap 用户协议和隐私政策");
        phone.Run("tap 我同意");
        phone.Run("type entAccount " + account);
        phone.Run("type entPassword " + password);
        phone.Run("tap 登录");
        return phone;
    }

    public void Dispose()
    {
        // Stopping frees the port so the next fixture can bind the same one.
        Server.StopAsync().GetAwaiter().GetResult();
    }
}
