using LantaVia.ViewModels;

namespace LantaVia.Views.CorePages;
public partial class Logout : ContentPage
{
	private DeviceRegistrationViewModel viewModel;
	/// <summary>
	/// Page for signing out; its only action logs out through the shell's logout (server logout,
	/// local data cleared, then the absolute route "//MainPage", which replaces the navigation stack).
	/// </summary>
	public Logout(DeviceRegistrationViewModel viewModel)
	{
		InitializeComponent();
		this.BindingContext = viewModel;
		this.viewModel = viewModel;
		
    }

	async void OnLogoutButtonClicked(object sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			if (Shell.Current is AppShell appShell)
				await appShell.Logout();
		});

	}
}
