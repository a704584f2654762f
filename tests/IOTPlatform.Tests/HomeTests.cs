/*
 * These tests play a logged-in phone through the home page, the device lists by type group,
 * search, QR-code scanning and a generic device page. One test starts the app in region mode by
 * writing its preferences file before launch. The switching test reads the server store before and
 * after a tap to see the change land at once. It then polls the screen until the server's push
 * shows the new value.
 */
using StubServer;
using Newtonsoft.Json.Linq;

namespace IOTPlatform.Tests;

/// <summary>Home, the device lists, search, scan and the generic device page, played on the phone.</summary>
public class HomeTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public HomeTests(AppFixture app)
    {
        m_app = app;
    }

    [Fact]
    public void Home_lists_the_type_groups_and_the_weather()
    {
        using var phone = m_app.LoggedIn();
        // `Show` only reads the current screen. Right after login that is the home page.
        var screen = phone.Show();
        Assert.StartsWith("== 首页 ==", screen);
        // The four item count covers the type groups and nothing else.
        Assert.Contains("ListView GroupListView (4 items)", screen);
        Assert.Contains("Label \"控制器\"", screen);
        Assert.Contains("Label \"采集器\"", screen);
        Assert.Contains("Label wea_loc \"北京市\"", screen);
        Assert.Contains("Label lblPercent_class \"1mm\"", screen);
        Assert.Contains("北京市气象台发布大风蓝色预警", screen);
    }

    [Fact]
    public void A_type_group_opens_its_devices()
    {
        using var phone = m_app.LoggedIn();
        // A type group lists only devices of its own type, so a controller stays out of this
        // sensor group.
        var screen = phone.Run("tap 温湿度 >");
        Assert.Contains("温室环境采集器", screen);
        Assert.Contains("果园土壤采集器", screen);
        Assert.DoesNotContain("温室开关控制器", screen);

        phone.Run("back");
        phone.Run("tab 我的");
        phone.Run("tap 设备类型");
        // The "我的" tab reaches the same type grouping through its device-type list. Its third type
        // holds the light sensor and not the weather station.
        screen = phone.Run("item lvwDevices 2");
        Assert.Contains("一号温室光照", screen);
        Assert.DoesNotContain("气象站", screen);
    }

    [Fact]
    public void Search_by_name_finds_one_and_an_unknown_name_finds_none()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 搜索");
        // Search matches on part of the name: a word that appears in only one device name finds
        // just that device.
        var screen = phone.Run("type entContent 开关");
        Assert.Contains("温室开关控制器", screen);
        Assert.DoesNotContain("果园土壤采集器", screen);
        // A name no device has leaves the list without the earlier match, so the list is replaced,
        // not added to.
        screen = phone.Run("type entContent 没有这个设备");
        Assert.DoesNotContain("温室开关控制器", screen);
    }

    [Fact]
    public void Switching_a_point_changes_it_and_the_push_updates_the_page()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 设备");
        // Opening the fourth device shows its own title. The two backs then return to the page
        // that holds the search.
        Assert.Contains("Label lblTitle \"果园土壤采集器\"", phone.Run("item lvwDevices 3"));
        phone.Run("back");
        phone.Run("back");
        phone.Run("tap 搜索");
        phone.Run("type entContent 温室开关");
        var screen = phone.Run("item lvwDevices 0");
        Assert.Contains("Label lblTitle \"温室开关控制器\"", screen);
        var store = ServerHost.StoreOf(m_app.Server);
        // The value is read from the store before the tap. The page must start by showing the same
        // value.
        string before = store.Get(Store.Points, 103).Value<string>("value");
        Assert.Equal(before, ValueAfter(screen, "补光灯"));

        phone.Run("tap 补光灯");
        // The tap changes the store at once, so `after` is the new value the page should come to
        // show.
        string after = store.Get(Store.Points, 103).Value<string>("value");
        Assert.NotEqual(before, after);
        // The page learns of the change only through the push, so the screen is re-read up to 20
        // times, 250 ms apart, about 5 s in all.
        for (int i = 0; i < 20 && ValueAfter(screen, "补光灯") != after; i++)
        {
            Thread.Sleep(250);
            screen = phone.Show();
        }
        Assert.Equal(after, ValueAfter(screen, "补光灯"));
        // Once the pushed value has arrived, the busy indicator must have stopped.
        Assert.DoesNotContain("ActivityIndicator running", screen);
    }

    /// <summary>The value label printed right after a point's name.</summary>
    static string ValueAfter(string screen, string name)
    {
        // Lines are trimmed so that indentation in the dump does not affect the exact match below.
        var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
        int i = lines.IndexOf("Label \"" + name + "\"");
        // This finds the first Label line after the name's own Label line, skipping non-label
        // lines such as a Switch. For example, `Label "补光灯"`, `Switch on`, `Label "1"` gives "1".
        var value = lines.Skip(i + 1).FirstOrDefault(l => l.StartsWith("Label "));
        // The result is null when the name's label is missing or no label follows it.
        // `Substring(6)` drops the `Label ` prefix and `Trim` removes the quotes.
        return i < 0 || value == null ? null : value.Substring(6).Trim('"');
    }

    [Fact]
    public void A_bad_code_is_refused_and_a_good_one_adds_the_device()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tap 设备");
        // The scan button opens the camera screen, and the `scan` command then feeds it the code
        // text.
        Assert.Contains("[camera]", phone.Run("tap btnScan"));
        // The code 12345 is refused with an alert, and the alert must be answered before scanning
        // again.
        Assert.Contains("该二维码有错误", phone.Run("scan 12345"));
        phone.Run("answer 确定");
        phone.Run("tap btnScan");
        var screen = phone.Run("scan 0231A2B3C4DTZ");
        Assert.Contains("智能网关", screen);
        screen = phone.Run("item type_listview 0");
        Assert.Contains("== 实时数据 ==", screen);
        // The new device is stored under the code the test expects, not under the raw scanned
        // text. `Single` also proves the first scan added exactly one device.
        var added = ServerHost.StoreOf(m_app.Server).Where(Store.Devices, d => d.Value<string>("comCode") == "021A2B3C4D").Single();
        Assert.Equal(10, added.Value<long>("parentId"));

        phone.Run("back");
        phone.Run("tap btnScan");
        phone.Run("scan 0231A2B3C4DTZ");
        // Scanning the same code again and choosing the type is refused with the device-exists
        // alert, so no second device is added.
        Assert.Contains("[alert] 设备已存在 |  | 确定", phone.Run("item type_listview 0"));
    }

    [Fact]
    public void Region_mode_shows_the_regions_and_a_region_opens_its_devices()
    {
        var dataDir = Path.Combine(Path.GetTempPath(), "iotplatform-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        // The preferences file is written before the phone starts, so the app reads region mode at
        // launch.
        File.WriteAllText(Path.Combine(dataDir, "shared_prefs_iotplatform.json"), "{\"homemodel\":\"true\"}");
        // Passing the folder makes `NewPhone` point the app at these prepared preferences instead
        // of an empty folder.
        using var phone = m_app.NewPhone(dataDir);
        phone.Start();
        phone.Run("tap 用户协议和隐私政策");
        phone.Run("tap 我同意");
        phone.Run("type entAccount admin");
        phone.Run("type entPassword 123456");
        var screen = phone.Run("tap 登录");
        // In region mode, login goes to a collection of two regions instead of the type groups.
        Assert.Contains("CollectionView land_regions (2 items)", screen);
        screen = phone.Run("item sub_region 0");
        Assert.Contains("温室开关控制器", screen);

        phone.Run("back");
        phone.Run("tab 我的");
        phone.Run("tap 关于我们");
        phone.Run("toggle swHomeModel");
        // Switching region mode off and confirming sends the app back to the login page.
        Assert.StartsWith("== 登录界面 ==", phone.Run("answer 确定"));
    }
}
