namespace LantaVia.CustomViews;

/// <summary>
/// Holds a page's content and shows a spinner in its place while the page loads.
/// </summary>
public class LoadingLayout : Grid
{
    private readonly ActivityIndicator indicator = new() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

    public LoadingLayout() => Add(indicator);

    public void SetLoadingState(bool isLoading)
    {
        indicator.IsRunning = indicator.IsVisible = isLoading;
        foreach (var child in Children.OfType<VisualElement>().Where(e => e != indicator))
            child.IsVisible = !isLoading;
    }
}
