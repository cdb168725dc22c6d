/*
 * Lists the user's registered devices and lets each one be enabled or disabled, removed, or
 * registered for monitoring. The view model loads the list, and every time its DeviceChangeDetails
 * changes, the rows are rebuilt. Each row's menu button opens a popup menu, and each row's check
 * box asks for confirmation before it sends a registration change. ModifyDevice sends a change
 * through the login service, warns about any error that is not masked, and then reloads the list.
 * The check box handlers and the confirmation popup share the registerCheckLock and shownPopup
 * fields.
 */
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Constants;
using LantaVia.Extenstions;
using LantaVia.ViewModels;
using LantaVia.ViewSpecificModels;

namespace LantaVia.Views.CorePages;

public partial class RegisteredDevices
{
    /// <summary>
    /// Sent as the request type together with the matching UpdateDeviceInfo field: IsActive goes
    /// with Is_active, and IsRegistered goes with Is_registered.
    /// </summary>
    private const string IsActive = "is_active", IsRegistered = "is_registered";
    private readonly DeviceRegistrationViewModel viewModel;
    private readonly LoginAndAuthService service;
    /// <summary>
    /// Set by the No button just before it flips the check box back, so the CheckedChanged raised
    /// by that flip is skipped once instead of opening another confirmation.
    /// </summary>
    private bool registerCheckLock;
    /// <summary>
    /// Holds the popup shown last; each ShowPopup call replaces it, so HidePopup can only close the
    /// latest one.
    /// </summary>
    private CommunityToolkit.Maui.Views.Popup? shownPopup;

    /// <summary>
    /// The devices view model; the menu's REMOVE goes through it.
    /// </summary>
    private DeviceRegistrationViewModel Device => viewModel;

    public RegisteredDevices(DeviceRegistrationViewModel viewModel, LoginAndAuthService service)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        this.service = service;
        BindingContext = viewModel;
        // The device rows are made afresh for every list the view model loads, because each row's
        // handlers keep the device they were set up for.
        viewModel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName != nameof(DeviceRegistrationViewModel.DeviceChangeDetails))
                return;
            // Clearing the source first makes the layout create every row again, with its Loaded
            // set-up, even when the same list instance is assigned.
            BindableLayout.SetItemsSource(devicesList, null);
            BindableLayout.SetItemsSource(devicesList, viewModel.DeviceChangeDetails?.Devices);
        };
        // The loading state is turned on only here; OnAppearing turns it off after each load, so
        // later reloads run without it.
        loadingLayout.SetLoadingState(isLoading: true);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await viewModel.GetRegisteredDevices();
        loadingLayout.SetLoadingState(isLoading: false);
    }

    /// <summary>
    /// The row's menu button: opens the device menu for that row.
    /// </summary>
    private void OnDeviceMenuClicked(object sender, EventArgs e)
    {
        // Each row's binding context is its DevicesListItem.
        var node = (DevicesListItem)((BindableObject)sender).BindingContext;
        ascee(sender, e, new PopupModel1(node.Is_active, node.Device_name, node.Id));
    }

    /// <summary>
    /// The row's monitor check box: set up once it is loaded.
    /// </summary>
    private void OnRegisterCheckBoxLoaded(object sender, EventArgs e) =>
        OnRegisterSwitchLoaded(sender, e, (DevicesListItem)((BindableObject)sender).BindingContext);

    private void ascee(object sender, EventArgs e, PopupModel1 model)
    {
        // Read when the menu opens: an active device shows DISABLE and would send Is_active false,
        // while an inactive one shows ENABLE and would send true.
        bool currentIsActive = model.Is_active;

        List<PopupButtonItem> popupButtons = new List<PopupButtonItem>
        {
            new (() => !currentIsActive ? "\u2714 ENABLE" : "\u2718 DISABLE", async () =>
            {
            }) { ConfirmationPopupConfig = PopupButtonItem.GetConfirmationPopupFor(
                new PopupCompose(
                    heading: $"{(currentIsActive ? "DISABLE" : "ENABLE")} DEVICE",
                    description: $"Are you sure you want to {(currentIsActive ? "DISABLE" : "ENABLE")} '{model.Title}'?"),
                async () => await ModifyDevice(new ModifyDevice(
                    DeviceId: model.Id,
                    type: IsActive, new UpdateDeviceInfo(
                        Is_active: !currentIsActive
                    ), key: "dev"
                ))
            )
            },
            new("\u2716 REMOVE", async () =>
            {
                // Passes the device id to the view model's FetchDevices, with no confirmation
                // step.
                await Device.FetchDevices(model.Id);
            })
        };

        // The menu is anchored to the menu button that was tapped.
        PopupMenu.SetPopupMenu(popupButtons, sender as View);
    }

    private void OnRegisterSwitchLoaded(object sender, EventArgs e, DevicesListItem node)
    {
        if (sender is CheckBox myCheckBox)
        {
            // Unhooked so the set-up runs once per check box; running it again would attach a
            // second CheckedChanged handler.
            myCheckBox.Loaded -= OnRegisterCheckBoxLoaded;
            // The stored state is set before the handler is attached, so the initial value does
            // not trigger a confirmation.
            myCheckBox.IsChecked = node.Is_registered;
            // Rows that cannot be updated still show their state but ignore taps.
            if (!node.isUpdateable)
                myCheckBox.InputTransparent = true;
            else
                myCheckBox.CheckedChanged += (s, e) =>
                {
                    if (registerCheckLock)
                    {
                        registerCheckLock = false;
                        return;
                    }

                    // IsChecked already holds the new value here; for example, ticking the box
                    // reads true and asks to register.
                    string message = myCheckBox.IsChecked
                        ? $"Are you sure to register '{node.Device_name}' to monitor?"
                        : $"Are you sure to unregister '{node.Device_name}' from monitoring?";
                    string title = myCheckBox.IsChecked ? "Register Device" : "Unregister Device";

                    EventHandler confirmAction = async (s, e) =>
                    {
                        // The result is ignored because ModifyDevice reports errors itself and
                        // reloads the list, which rebuilds every row from the server's state.
                        _ = await ModifyDevice(new ModifyDevice(
                            DeviceId: node.Id,
                            type: IsRegistered,
                            new UpdateDeviceInfo(
                                Is_registered: myCheckBox.IsChecked
                            ),
                            key: "dev"
                        ));

                        Popup.HidePopup(this);
                    };

                    EventHandler cancelAction = (s, e) =>
                    {
                        // Flipping the box back raises CheckedChanged again; the lock makes that
                        // handler return at once and clears the lock.
                        registerCheckLock = true;
                        myCheckBox.IsChecked = !myCheckBox.IsChecked;
                        Popup.HidePopup(this);
                    };

                    View contentView = Popup.GetConfirmationPopupLayout(title, message, confirmAction, cancelAction);
                    ShowPopup(contentView);
                };
        }
    }

    /// <summary>
    /// Sends the change, shows the server's message when it fails, and reloads the list so every
    /// row shows the server's state.
    /// </summary>
    private async Task<bool> ModifyDevice(ModifyDevice request)
    {
        var response = await service.ModifyDevice(request);
        if (response.Status == Status.Error && response.Message.ShouldMaskError() == false)
            await DisplayAlert("Warning", response.Message, "Ok");
        await viewModel.GetRegisteredDevices();
        // Returns true only for Success; any other status returns false, even when no alert was
        // shown.
        return response.Status == Status.Success;
    }

    private void ShowPopup(View content)
    {
        // Tapping outside cannot close it, so only the Yes or No handlers close it.
        shownPopup = new CommunityToolkit.Maui.Views.Popup { Content = content, CanBeDismissedByTappingOutsideOfPopup = false };
        CommunityToolkit.Maui.Views.PopupExtensions.ShowPopup(this, shownPopup);
    }

    /// <summary>
    /// The page's confirmation popup: a title, a message and Yes/No buttons.
    /// </summary>
    private static class Popup
    {
        /// <summary>
        /// Both buttons only run the given handlers, so each handler has to close the popup itself.
        /// </summary>
        public static View GetConfirmationPopupLayout(string title, string message, EventHandler confirmAction, EventHandler cancelAction)
        {
            var yes = new Button { Text = "Yes" };
            yes.Clicked += confirmAction;
            var no = new Button { Text = "No" };
            no.Clicked += cancelAction;
            return new VerticalStackLayout
            {
                Padding = 30, Spacing = 10,
                Children = { new Label { Text = title, FontAttributes = FontAttributes.Bold }, new Label { Text = message }, new HorizontalStackLayout { Spacing = 10, Children = { yes, no } } }
            };
        }

        /// <summary>
        /// Does nothing if no popup has been shown yet.
        /// </summary>
        public static void HidePopup(RegisteredDevices page) => page.shownPopup?.Close();
    }
}
