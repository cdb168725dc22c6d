namespace LantaVia.ViewSpecificModels;

/// <summary>
/// The row a device menu is opened for.
/// </summary>
public record PopupModel1(bool Is_active, string Title, string Id);

/// <summary>
/// Heading and text of a confirmation.
/// </summary>
public record PopupCompose(string heading, string description);

/// <summary>
/// A confirmation asked after a menu item is chosen; OnConfirm runs only on yes.
/// </summary>
public record ConfirmationPopupConfig(PopupCompose Compose, Func<Task> OnConfirm);

/// <summary>
/// One menu entry: its text (read when the menu opens), its action, and an optional confirmation.
/// </summary>
public class PopupButtonItem(Func<string> text, Func<Task> action)
{
    public PopupButtonItem(string text, Func<Task> action) : this(() => text, action) { }

    public Func<string> Text { get; } = text;
    public Func<Task> Action { get; } = action;
    public ConfirmationPopupConfig? ConfirmationPopupConfig { get; init; }

    public static ConfirmationPopupConfig GetConfirmationPopupFor(PopupCompose compose, Func<Task> onConfirm) => new(compose, onConfirm);
}

public static class PopupMenu
{
    /// <summary>
    /// Shows the items as an action sheet on the page holding the anchor. The chosen item's action
    /// runs, then its confirmation, if it has one, is asked and its OnConfirm runs on yes.
    /// </summary>
    public static async void SetPopupMenu(List<PopupButtonItem> items, View? anchor)
    {
        Element? page = anchor;
        while (page != null && page is not Page)
            page = page.Parent;
        var host = page as Page ?? Shell.Current;
        var choice = await host.DisplayActionSheet(null, "Cancel", null, items.Select(e => e.Text()).ToArray());
        var item = items.FirstOrDefault(e => e.Text() == choice);
        if (item == null)
            return;
        await item.Action();
        if (item.ConfirmationPopupConfig is { } config
            && await host.DisplayAlert(config.Compose.heading, config.Compose.description, "Yes", "No"))
            await config.OnConfirm();
    }
}
