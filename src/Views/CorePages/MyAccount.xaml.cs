namespace LantaVia.Views.CorePages;

/// <summary>
/// The sidebar's My Account entry: only its title, as nothing else of it exists.
/// </summary>
public partial class MyAccount : ContentPage
{
    public MyAccount()
    {
        InitializeComponent();
    }
}
