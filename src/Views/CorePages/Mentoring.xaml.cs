namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's Mentoring entry: only its title, as nothing else of it exists.
/// </summary>
public partial class Mentoring : ContentPage
{
    public Mentoring()
    {
        InitializeComponent();
    }
}
