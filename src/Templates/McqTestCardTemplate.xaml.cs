using Microsoft.Maui.Controls;
using System;
using LantaVia.ApiService.NetworkModels;

namespace LantaVia.Templates;

public partial class McqTestCardTemplate : ContentView
{
    public McqTestCardTemplate()
    {
        InitializeComponent();
    }

    // Bindable property for MCQ test data
    public static readonly BindableProperty McqTestProperty =
        BindableProperty.Create(
            nameof(McqTest),
            typeof(McqTestItem),
            typeof(McqTestCardTemplate),
            default(McqTestItem),
            BindingMode.TwoWay);

    /// <summary>
    /// The default is null.
    /// </summary>
    public McqTestItem McqTest
    {
        // Bindings write through SetValue and skip this setter, so any extra logic belongs in a
        // property-changed callback, not here.
        get => (McqTestItem)GetValue(McqTestProperty);
        set => SetValue(McqTestProperty, value);
    }

    // Event raised when ViewDetails is clicked
    public event EventHandler<McqTestItem> ViewDetailsClicked;

    // Handler for ViewDetailsButton click
    private void ViewDetailsButton_ViewDetailsClicked(object sender, EventArgs e)
    {
        // A click with no test bound raises nothing.
        if (McqTest != null)
        {
            // Raise event with the McQ test item
            ViewDetailsClicked?.Invoke(this, McqTest);
        }
    }
}
