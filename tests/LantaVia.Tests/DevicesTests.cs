/*
 * Runs the headless app through the device checks the stub server makes at sign-in and on
 * navigation. The cases are registering an unknown computer, the over-limit and no-changes-left
 * errors, the Registered Devices page with its deactivate, disable, remove and monitor actions,
 * and the disabled-device, type-mismatch, version and missing-email pages. DeviceTest snapshots
 * the seed student's device state and the server's version limits in its constructor, and its
 * Dispose writes them back after the base has disposed. Tests change these server objects
 * directly, so without that restore the next test would not start as the registered laptop.
 */
using LantaVia.Host;
using LantaVia.StubServer;
using LantaVia.ViewModels;
using LantaVia.Views.CorePages;
using RegisteredDevicesPage = LantaVia.Views.CorePages.RegisteredDevices;
using Device = LantaVia.StubServer.Device;

namespace LantaVia.Tests;

/// <summary>
/// Keeps the seed student's device state (devices, history, changes left, session holder) and the
/// server's version limits, and puts them back after the test, so the other tests still run as the
/// registered laptop.
/// </summary>
public abstract class DeviceTest : AppTest, IDisposable
{
    /// <summary>
    /// The server-side record for the base's Phone. Tests change it directly to set up each case.
    /// </summary>
    protected readonly Student Student;
    /// <summary>
    /// Each device is kept with the three flags tests may flip in place, so Dispose restores both
    /// which devices the list holds and the fields of those same Device objects.
    /// </summary>
    readonly List<(Device Device, bool Active, bool Registered, string Type)> devices;
    /// <summary>
    /// The history count is a length, not a copy, so Dispose can only drop entries appended after
    /// it; entries edited or removed in place are not undone.
    /// </summary>
    readonly int history, changes, minVersion, forcedMinVersion;
    readonly string? session;

    /// <summary>
    /// With no argument the test runs as the seed laptop. The constructor body runs after the base
    /// constructor, so the snapshot sees whatever state the base left.
    /// </summary>
    protected DeviceTest(string? deviceId = SeedLaptop) : base(deviceId)
    {
        // The null-forgiving operator means a missing seed phone fails on the next line with a
        // null reference, not here.
        Student = Server.StudentByPhone(Phone)!;
        devices = Student.Devices.Select(d => (d, d.IsActive, d.IsRegistered, d.Type)).ToList();
        (history, changes, session) = (Student.DeviceHistory.Count, Student.RemainingDeviceChanges, Student.SessionDevice);
        (minVersion, forcedMinVersion) = (Server.MinVersion, Server.ForcedMinVersion);
    }

    /// <summary>
    /// Builds a device from the display name and inserts it into the student's list; at -1 appends,
    /// 0 puts it first.
    /// </summary>
    protected Device AddDevice(string name, int at = -1)
    {
        // Spaces become dashes in both ids, e.g. "Old Desk" gives Id "dev-Old-Desk" and DeviceId
        // "TEST-Old-Desk".
        var dev = new Device { Id = "dev-" + name.Replace(' ', '-'), DeviceId = "TEST-" + name.Replace(' ', '-'), Name = name };
        Student.Devices.Insert(at < 0 ? Student.Devices.Count : at, dev);
        return dev;
    }

    /// <summary>
    /// Waits for the named element to show the text; lists are rebuilt off the test's thread.
    /// </summary>
    protected Task UntilText(string name, string text, int row = 0) => Until(() => Shown(name, row) is { } e && HeadlessApp.TextOf(e) == text);

    /// <summary>
    /// The named element (in list row n), or null while it is not on the screen.
    /// </summary>
    protected Element? Shown(string name, int row = 0)
    {
        // App.Find throws InvalidOperationException when nothing matches. Mapping that to null
        // lets Until poll until the element appears.
        try { return App.Find(name, row); }
        catch (InvalidOperationException) { return null; }
    }

    protected bool Shows(string name) => Shown(name) != null;

    /// <summary>
    /// The cast holds only on pages bound to DeviceRegistrationViewModel; the tests use it on the
    /// Registered Devices and switch-detected pages.
    /// </summary>
    protected DeviceRegistrationViewModel Vm => (DeviceRegistrationViewModel)Page.BindingContext;

    /// <summary>
    /// Hides the base Dispose. Because this class re-lists IDisposable, an interface call lands
    /// here, and this method then calls the base itself.
    /// </summary>
    public new void Dispose()
    {
        // The app is torn down before the student is touched, so nothing it still runs reads a
        // half-restored device list.
        base.Dispose();
        // Clearing and re-adding restores the saved order, drops devices AddDevice put in and
        // brings back ones a test removed.
        Student.Devices.Clear();
        foreach (var (d, active, registered, type) in devices)
        {
            (d.IsActive, d.IsRegistered, d.Type) = (active, registered, type);
            Student.Devices.Add(d);
        }
        // E.g. 3 entries saved and 5 now removes the 2 entries from index 3 on.
        Student.DeviceHistory.RemoveRange(history, Student.DeviceHistory.Count - history);
        (Student.RemainingDeviceChanges, Student.SessionDevice) = (changes, session);
        (Server.MinVersion, Server.ForcedMinVersion) = (minVersion, forcedMinVersion);
    }
}

/// <summary>
/// Runs as a computer the server does not know yet.
/// </summary>
public class NewDeviceTests() : DeviceTest("TEST-NEW-DESK")
{
    [Fact]
    public async Task Signing_in_from_a_new_device_registers_it_with_a_name_of_three_or_more_letters()
    {
        // With no device holding the session, sign-in goes to registration rather than to switch
        // detection.
        Student.SessionDevice = null;
        await SignIn();
        await UntilPage<DeviceRegistration>();
        Type("deviceNameEntry", "ab");
        Tap("registerButton");
        // The two-letter name is refused with an alert and no device is created on the server.
        await Until(() => LastAlert().Contains("Device Name can't be smaller than 3 characters"));
        Assert.DoesNotContain(Student.Devices, d => d.DeviceId == "TEST-NEW-DESK");

        Type("deviceNameEntry", "Home Desktop");
        Tap("registerButton");
        await UntilPage<Courses>();
        Assert.Equal("Home Desktop", Student.Devices.Single(d => d.DeviceId == "TEST-NEW-DESK").Name);
    }

    [Fact]
    public async Task Over_the_limit_the_blocking_device_is_unregistered_then_this_one_registers_and_switches_the_session_here()
    {
        // Putting the extra device first makes it the blocking device the error page names.
        AddDevice("Old Desk", at: 0);
        Student.SessionDevice = SeedLaptop;
        await SignIn();
        await UntilPage<GenericDeviceErrors>();
        // D0003 is the over-limit code that offers an unregister button, unlike D0001 below.
        await UntilText("errorCodeLabel", "Error code: D0003");
        await UntilText("registeredDeviceNameLabel", "Old Desk");
        Tap("unregisterButton");
        await UntilPage<DeviceRegistration>();
        Assert.DoesNotContain(Student.Devices, d => d.Name == "Old Desk");
        // Unregistering spent one change, taking the seed's 3 down to 2.
        Assert.Equal(2, Student.RemainingDeviceChanges);

        // The laptop still holds the session, so the next call from here meets S0004.
        Type("deviceNameEntry", "Home Desktop");
        Tap("registerButton");
        await UntilPage<DeviceSwitchDetected>();
        // The switch page lists the device that still holds the session.
        Assert.Equal("Study Laptop", Vm.ActiveDevices.Single().Device_name);
        Tap("switchButton");
        await UntilPage<Courses>();
        // Switching moves the session holder to this computer.
        Assert.Equal("TEST-NEW-DESK", Student.SessionDevice);
    }

    [Fact]
    public async Task With_no_changes_left_D0001_shows_the_error_page_without_unregistering()
    {
        AddDevice("Old Desk");
        Student.RemainingDeviceChanges = 0;
        await SignIn();
        await UntilPage<GenericDeviceErrors>();
        await UntilText("errorCodeLabel", "Error code: D0001");
        // With zero changes left the error page gives no way to unregister.
        Assert.False(Shows("unregisterButton"));
    }
}

/// <summary>
/// Runs as the seed student's registered laptop.
/// </summary>
public class DevicesTests : DeviceTest
{
    /// <summary>
    /// Signs in and opens Registered Devices from the sidebar entry. It waits for the list
    /// separately because the page shows before its list is built.
    /// </summary>
    async Task OpenRegisteredDevices()
    {
        await SignIn();
        await UntilPage<Courses>();
        Tap("Device Registration");
        await UntilPage<RegisteredDevicesPage>();
        await Until(() => Shows("devicesList"));
    }

    [Fact]
    public async Task The_sidebar_page_lists_the_devices_the_history_and_the_changes_left()
    {
        await OpenRegisteredDevices();
        // The seed has three devices and only the laptop carries a name.
        Assert.Equal(["Study Laptop", null, null], Vm.DeviceChangeDetails.Devices.Select(d => d.Device_name));
        Assert.Equal(["C", "M", "T"], Vm.DeviceChangeDetails.Devices.Select(d => d.Device_type));
        await UntilText("remainingChangesLabel", "Remaining device changes: 3");
        Assert.Contains(Vm.DeviceChangeDetails.Device_request_history, h => h.Device_request_type == "REGISTER" && h.Device_name == "Study Laptop");
    }

    [Fact]
    public async Task Deactivating_a_device_asks_a_reason_and_reloads_the_list_without_it()
    {
        var desk = AddDevice("Old Desk");
        await OpenRegisteredDevices();
        // Row 2 of the list holds the added device's deactivate button; the button first opens the
        // reason picker.
        Tap("deactivateButton", row: 2);
        await Until(() => Shows("reasonPicker"));
        Type("reasonPicker", "Replaced with a new device");
        Tap("deactivateButton");
        await Until(() => Vm.DeviceChangeDetails.Devices.All(d => d.Device_name != "Old Desk"));
        // The device leaves the server list, and the chosen reason is stored on the device object
        // as its Comment.
        Assert.DoesNotContain(desk, Student.Devices);
        Assert.Equal("Replaced with a new device", desk.Comment);
        // One deactivation takes the seed's 3 changes down to 2.
        await UntilText("remainingChangesLabel", "Remaining device changes: 2");
    }

    [Fact]
    public async Task A_removal_the_server_refuses_shows_its_message_and_keeps_the_device()
    {
        AddDevice("Old Desk");
        Student.RemainingDeviceChanges = 0;
        await OpenRegisteredDevices();
        Tap("deactivateButton", row: 2);
        await Until(() => Shows("reasonPicker"));
        // The second tap submits without choosing a reason; the server refuses because no changes
        // are left.
        Tap("deactivateButton");
        await Until(() => LastAlert().Contains("No device changes left this month"));
        Assert.Contains(Student.Devices, d => d.Name == "Old Desk");
    }

    [Fact]
    public async Task The_device_menu_disables_and_removes_and_the_monitor_box_asks_before_it_changes()
    {
        var desk = AddDevice("Old Desk");
        await OpenRegisteredDevices();

        // Answers are queued before the tap: first the action-sheet choice, then the confirm
        // alert's yes.
        App.Dialogs.ActionSheetAnswers.Enqueue("\u2718 DISABLE");
        App.Dialogs.AlertAnswers.Enqueue(true);
        Tap("deviceMenuButton", row: 2);
        await Until(() => !desk.IsActive && Shown("deviceStatusLabel", 2) is Label { Text: "Inactive" });
        Assert.Contains("'DISABLE DEVICE' 'Are you sure you want to DISABLE 'Old Desk'?'", LastAlert());
        // Lets the list reload settle before the next tap, so it lands on the rebuilt row.
        await Quiet();

        Tap("registerCheckBox", row: 2);
        // Declining leaves the server flag set, and the box returns to checked.
        Tap("No");
        await Quiet();
        Assert.True(desk.IsRegistered);
        Assert.True(Shown("registerCheckBox", 2) is CheckBox { IsChecked: true });
        Tap("registerCheckBox", row: 2);
        Tap("Yes");
        await Until(() => !desk.IsRegistered && Shown("registerCheckBox", 2) is CheckBox { IsChecked: false });
        await Quiet();

        // Remove goes through the same reason picker and deactivate button as on the row.
        App.Dialogs.ActionSheetAnswers.Enqueue("\u2716 REMOVE");
        Tap("deviceMenuButton", row: 2);
        await Until(() => Shows("reasonPicker"));
        Tap("deactivateButton");
        await Until(() => !Student.Devices.Contains(desk) && Vm.DeviceChangeDetails.Devices.All(d => d.Device_name != "Old Desk"));
    }

    [Fact]
    public async Task A_disabled_device_or_one_of_another_type_lands_on_its_page()
    {
        await SignIn();
        await UntilPage<Courses>();
        var laptop = Student.Devices.Single(d => d.DeviceId == SeedLaptop);

        // A disabled laptop is caught on the next navigation, which lands on the D0005 error page.
        laptop.IsActive = false;
        await GoTo("//Home");
        await UntilPage<GenericDeviceErrors>();
        await UntilText("errorCodeLabel", "Error code: D0005");

        laptop.IsActive = true;
        // An active device whose type no longer matches goes to the mismatch page instead.
        laptop.Type = "M";
        await GoTo("//Home");
        await UntilPage<DeviceMismatch>();
        await UntilText("registeredDeviceNameLabel", "Study Laptop");
    }

    [Fact]
    public async Task Version_codes_land_on_the_upgrade_page()
    {
        await SignIn();
        await UntilPage<Courses>();
        // Raising only MinVersion gives V0002, and raising ForcedMinVersion as well gives V0003.
        foreach (var (min, forced, code) in new[] { (999999, Server.ForcedMinVersion, "V0002"), (999999, 999999, "V0003") })
        {
            (Server.MinVersion, Server.ForcedMinVersion) = (min, forced);
            await GoTo("//Home");
            await UntilPage<VersionUpgrade>();
            Assert.Equal(code, ((VersionControlViewModel)Page.BindingContext).ErrorCode);
            (Server.MinVersion, Server.ForcedMinVersion) = (0, 0);
            await GoTo("//Course");
            await UntilPage<Courses>();
        }
    }

    [Fact]
    public async Task A_profile_without_an_email_lands_on_EditPersonalInfo()
    {
        // This seed phone has a profile with no email, which the server reports as D0006.
        await SignIn("9123456780");
        await UntilPage<EditPersonalInfo>();
        Assert.Equal("D0006", ((EditPersonalInfoViewModel)Page.BindingContext).ErrorCode);
    }
}
