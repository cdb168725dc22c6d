using LantaVia.ApiService.NetworkModels;
using LantaVia.Constants;

namespace LantaVia.Views.CorePages;

public partial class RegisteredDevices
{
    public RegisteredDevices()
    {
        InitializeComponent();
        loadingLayout.SetLoadingState(isLoading: true);
    }

    private void ascee(object sender, EventArgs e, PopupModel1 model)
    {
        // The state is captured once, so the label, heading, description and sent value all agree.
        // The request always sends the opposite of this value.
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
                await Device.FetchDevices(model.Id);
            })
        };

        PopupMenu.SetPopupMenu(popupButtons, sender as View);
    }

    private void OnRegisterSwitchLoaded(object sender, EventArgs e, DevicesListItem node)
    {
        if (sender is CheckBox myCheckBox)
        {
            myCheckBox.Loaded -= (s, e) => OnRegisterSwitchLoaded(s, e, node);
            myCheckBox.IsChecked = node.Is_registered;
            // Devices that are not updateable still show their registration state but ignore taps,
            // and get no change handler.
            if (!node.isUpdateable)
                myCheckBox.InputTransparent = true;
            else
                myCheckBox.CheckedChanged += (s, e) =>
                {
                    // The lock absorbs exactly one event. It is cleared here and that change is
                    // ignored, so a revert made in code does not open another confirmation.
                    if (registerCheckLock)
                    {
                        registerCheckLock = false;
                        return;
                    }

                    // IsChecked already holds the new value at this point, so the wording and
                    // title describe the change the user just made.
                    string message = myCheckBox.IsChecked
                        ? $"Are you sure to register '{node.Device_name}' to monitor?"
                        : $"Are you sure to unregister '{node.Device_name}' from monitoring?";
                    string title = myCheckBox.IsChecked ? "Register Device" : "Unregister Device";

                    EventHandler confirmAction = async (s, e) =>
                    {
                        // The request sends the box's current value, which is the state the user
                        // is confirming.
                        _ = await ModifyDevice(new ModifyDevice(
                            DeviceId: node.Id,
                            type: IsRegistered,
                            new UpdateDeviceInfo(
                                Is_registered: myCheckBox.IsChecked
                            ),
                            key: "dev"
                        ));
                        registerCheckLock = true;

                        Popup.HidePopup(this);
                    };

                    EventHandler cancelAction = (s, e) =>
                    {
                        // Reverting IsChecked below raises CheckedChanged again. Setting the lock
                        // first makes the handler skip that one event.
                        registerCheckLock = true;
                        myCheckBox.IsChecked = !myCheckBox.IsChecked;
                        Popup.HidePopup(this);
                    };

                    View contentView = Popup.GetConfirmationPopupLayout(title, message, confirmAction, cancelAction);
                    ShowPopup(contentView);
                };
        }
    }
}
