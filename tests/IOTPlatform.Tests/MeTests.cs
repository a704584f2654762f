/*
 * Covers the account page reached from the 我的 tab: profile edits, password change, head image,
 * after-sales and about pages, and switching account. Profile() logs in, opens the tab, taps
 * lblAccount and checks that lblNickName is shown before it returns the phone. Edits go through a
 * value page (edtValue, then 保存). The tests compare the labels on screen with the user record in
 * the server store. Because the fixture's server is shared, the password test puts user 1's
 * password back in a finally block.
 */
using StubDevice;
using StubServer;

namespace IOTPlatform.Tests;

public class MeTests : IClassFixture<AppFixture>
{
    readonly AppFixture m_app;

    public MeTests(AppFixture app)
    {
        m_app = app;
    }

    /// <summary>
    /// The caller owns the returned phone and must dispose it; the tests do this with using.
    /// </summary>
    Phone Profile()
    {
        var phone = m_app.LoggedIn();
        phone.Run("tab 我的");
        Assert.Contains("lblNickName", phone.Run("tap lblAccount"));
        return phone;
    }

    [Fact]
    public void Nickname_and_phone_changes_show_on_the_profile_and_an_empty_nickname_is_refused()
    {
        using var phone = Profile();
        phone.Run("tap 昵称");
        phone.Run("type edtValue 老王");
        var screen = phone.Run("tap 保存");
        Assert.Contains("lblNickName \"老王\"", screen);

        phone.Run("tap 联系电话");
        phone.Run("type edtValue 13900000002");
        screen = phone.Run("tap 保存");
        Assert.Contains("lblPhone \"13900000002\"", screen);
        // User 1 is the account that LoggedIn signs in with, since the nickname edited on the
        // phone is expected on this record.
        var user = ServerHost.StoreOf(m_app.Server).Get("users", 1);
        Assert.Equal("老王", user.Value<string>("nickName"));

        phone.Run("tap 昵称");
        // A value that is only blank is refused with 没有输入昵称 instead of being saved.
        phone.Run("type edtValue  ");
        Assert.Contains("没有输入昵称，请重新填写", phone.Run("tap 保存"));
    }

    [Fact]
    public void A_changed_password_logs_in_next_time()
    {
        using (var phone = Profile())
        {
            phone.Run("tap 修改密码");
            phone.Run("type entSrcPwd 123456");
            phone.Run("type entDstPwd 654321");
            phone.Run("type entDstPwd2 654321");
            phone.Run("tap 保存");
        }
        // The finally restores the old password even if logging in with the new one fails, so the
        // default login used by other tests in this class still works.
        try
        {
            using var again = m_app.LoggedIn(password: "654321");
            Assert.StartsWith("== 首页 ==", again.Show());
        }
        finally
        {
            // Writes the password directly into the store instead of going through the app.
            ServerHost.StoreOf(m_app.Server).Update("users", 1, u => u["password"] = "123456");
        }
    }

    [Fact]
    public void A_photo_from_the_camera_becomes_the_head_image()
    {
        using var phone = Profile();
        phone.Run("tap 头像");
        // 拍照 chooses the camera option in the sheet opened by 头像.
        Assert.Contains("修改成功", phone.Run("answer 拍照"));
        var head = ServerHost.StoreOf(m_app.Server).Get("users", 1).Value<string>("headPath");
        // The user's headPath must match the fileName of exactly one stored head image, which
        // shows the upload was both stored and linked.
        Assert.Single(ServerHost.StoreOf(m_app.Server).Where(MeApi.HeadImages, i => i.Value<string>("fileName") == head));
    }

    [Fact]
    public void After_sales_calls_the_service_and_about_opens_the_agreements()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tab 我的");
        phone.Run("tap 客服服务");
        // Tapping the first after-sales row places a call, which the screen shows as a [call]
        // line.
        Assert.Contains("[call] 400-000-0000", phone.Run("item lvwAfterSale 0"));
        phone.Run("back");
        phone.Run("tap 关于我们");
        // The agreement pages are checked only by the end of the address they open.
        Assert.Contains("/ServiceAgree\"", phone.Run("tap 服务协议"));
        phone.Run("back");
        Assert.Contains("/PrivatePolycy\"", phone.Run("tap 隐私政策"));
    }

    [Fact]
    public void Switching_account_goes_back_to_the_login_page()
    {
        using var phone = m_app.LoggedIn();
        phone.Run("tab 我的");
        Assert.StartsWith("== 登录界面 ==", phone.Run("tap 切换账号"));
    }
}
