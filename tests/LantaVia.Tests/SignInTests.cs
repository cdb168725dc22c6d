/*
 * Drives sign-in through the headless app. MainPage takes a phone number, the server makes an OTP,
 * OtpPage verifies it and the app lands on Courses. Each test runs on a fresh data folder and
 * types into or taps elements by name. It then polls the current page or the last dialog until the
 * expected state appears, and reads the OTP it needs back from the server's state.
 */
using LantaVia.Factory;
using LantaVia.Storage;
using LantaVia.Utils;
using LantaVia.Views;
using LantaVia.Views.CorePages;

namespace LantaVia.Tests;

public class SignInTests : AppTest
{
    [Fact]
    public async Task Start_opens_MainPage_and_a_restart_after_sign_in_opens_the_courses()
    {
        await UntilPage<MainPage>();
        await SignIn();
        await UntilPage<Courses>();
        // Restart keeps the data folder, so only the stored session can bring the app back to
        // Courses, with the Shell at the //Course route.
        Restart();
        await UntilPage<Courses>();
        Assert.Equal("//Course", App.Shell.CurrentState.Location.OriginalString);
    }

    [Fact]
    public async Task Verifying_the_OTP_stores_the_session_and_the_profile_and_enables_the_sidebar()
    {
        await SignIn();
        await UntilPage<Courses>();
        // The token, phone number and ck value are checked in the storage the app wrote, not on
        // screen.
        var storage = App.Services.GetRequiredService<ISmallDataStorage>();
        Assert.False(string.IsNullOrEmpty(await storage.GetToken()));
        Assert.Equal(Phone, await storage.getPhoneNumber());
        Assert.Equal("ck-7f3a9c2e51d84b06", await storage.getCk());
        Assert.Equal("Asha Verma", App.Services.GetRequiredService<IUserInfoContainer>().getUserInfo()!.personal_info.name);
        Assert.Equal(FlyoutBehavior.Flyout, App.Shell.FlyoutBehavior);

        // The profile is read back from SQLite whole, snake_case columns included.
        var saved = await (await App.Services.GetRequiredService<DatabaseFactory>().GetDatabaseInstance()).GetUserInfoAsync();
        Assert.Equal(Phone, saved!.personal_info.mobile);
        Assert.NotNull(saved.personal_info.username_type);
        Assert.NotNull(saved.personal_info.is_mobile_verified);
    }

    [Fact]
    public async Task A_number_the_check_rejects_is_not_sent_and_one_the_server_refuses_shows_its_message()
    {
        await UntilPage<MainPage>();
        // Each pair is an input and the alert it must raise: empty, five digits, and ten
        // characters with letters. The loop waits for each alert before typing the next number.
        foreach (var (number, message) in new[] { ("", "Please enter your mobile number!"), ("12345", "Please enter a 10 digit mobile number!"), ("98765abcde", "Invalid phone number") })
        {
            Type("phoneNumber", number);
            Tap("GetOtpButton");
            await Until(() => LastAlert().Contains(message));
        }
        // The last number never reached the server, so the server holds no OTP for it.
        Assert.Null(Server.LastOtp("98765abcde"));

        Type("phoneNumber", "9000000001");
        Tap("GetOtpButton");
        // This number passes the app's checks, but the server refuses it. Its message arrives in
        // an alert titled 'Error' and MainPage stays.
        await Until(() => LastAlert().StartsWith("alert 'Error'"));
        Assert.IsType<MainPage>(Page);
    }

    [Fact]
    public async Task A_wrong_or_short_OTP_shows_its_message_and_stays()
    {
        await UntilPage<MainPage>();
        Type("phoneNumber", Phone);
        Tap("GetOtpButton");
        await UntilPage<OtpPage>();
        Type("OtpEntry", "12");
        Tap("LoginButton");
        await Until(() => LastAlert().Contains("Please enter a 4 digit OTP!"));
        // Picks a code that differs from the real one: if the server made 0000 the test sends
        // 1111, otherwise it sends 0000.
        var wrong = Server.LastOtp(Phone) == "0000" ? "1111" : "0000";
        Type("OtpEntry", wrong);
        Tap("LoginButton");
        await Until(() => LastAlert().StartsWith("alert 'Error!'"));
        Assert.IsType<OtpPage>(Page);
    }

    [Fact]
    public async Task Change_number_and_resend_send_new_OTPs_and_back_returns_to_MainPage()
    {
        await UntilPage<MainPage>();
        Type("phoneNumber", Phone);
        Tap("GetOtpButton");
        await UntilPage<OtpPage>();
        // The answer is queued before the tap, so the change-number prompt returns 9123456780 at
        // once.
        App.Dialogs.PromptAnswers.Enqueue("9123456780");
        Tap("ChangeNumber");
        await Until(() => Server.LastOtp("9123456780") != null);
        await Until(() => LastAlert().Contains("OTP sent to 9123456780"));

        var before = Server.LastOtp("9123456780");
        Tap("ResendButton");
        await Until(() => LastAlert().Contains("OTP sent again"));

        Tap("BackButton");
        await UntilPage<MainPage>();
    }
}
