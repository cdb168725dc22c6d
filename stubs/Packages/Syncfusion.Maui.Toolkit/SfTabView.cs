// Stand-in for the NuGet package "Syncfusion.Maui.Toolkit": SfTabView (ItemsSource,
// ContentItemTemplate, SelectedIndex) and ConfigureSyncfusionToolkit, with the toolkit XAML namespace.
// Shows the selected item's content, made from ContentItemTemplate (a DataTemplateSelector is
// asked per item) with BindingContext = the item; each tab's view is kept until ItemsSource changes.
using System.Collections;
using System.Collections.Specialized;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/maui/toolkit", "Syncfusion.Maui.Toolkit.TabView")]

namespace Syncfusion.Maui.Toolkit.TabView
{
    /// <summary>
    /// Draws no tab headers or tab bar, only the content of the selected item. The toolkit's
    /// SfTabView also shows a header strip for its items.
    /// </summary>
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfTabView), propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ContentItemTemplateProperty = BindableProperty.Create(
            nameof(ContentItemTemplate), typeof(DataTemplate), typeof(SfTabView), propertyChanged: (b, _, _) => ((SfTabView)b).Reset());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
            propertyChanged: (b, _, _) => ((SfTabView)b).ShowSelected());

        readonly Dictionary<object, View> _views = new();

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate? ContentItemTemplate { get => (DataTemplate?)GetValue(ContentItemTemplateProperty); set => SetValue(ContentItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        static void OnItemsSourceChanged(BindableObject b, object? oldValue, object? newValue)
        {
            var tabs = (SfTabView)b;
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= tabs.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += tabs.OnCollectionChanged;
            tabs.Reset();
        }

        void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Reset();

        void Reset()
        {
            _views.Clear();
            ShowSelected();
        }

        void ShowSelected()
        {
            var item = ItemsSource?.Cast<object?>().ElementAtOrDefault(SelectedIndex);
            if (item is null || ContentItemTemplate is not DataTemplate template) { Content = null; return; }
            if (!_views.TryGetValue(item, out var view))
            {
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, this);
                var made = template?.CreateContent();
                view = made as View ?? new ContentView();
                view.BindingContext = item;
                _views[item] = view;
            }
            Content = view;
        }
    }
}

namespace Syncfusion.Maui.Toolkit.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>The stand-in's controls need no handlers, so there is nothing to register.</summary>
        public static MauiAppBuilder ConfigureSyncfusionToolkit(this MauiAppBuilder builder) => builder;
    }
}
