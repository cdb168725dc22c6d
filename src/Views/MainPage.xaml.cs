/*
 * Login page that jumps to the course route when a stored token exists and otherwise collects a
 * phone number. The Get OTP tap validates the number through the view model and shows a loading
 * popup while an OTP is requested. It then closes the popup and, on a successful response, opens
 * OtpPage with the number as a query parameter.
 */
using LantaVia.Config;
using LantaVia.ViewModels;
using Microsoft.Maui.Graphics;
using LantaVia.Constants;
using LantaVia.Popups;
using LantaVia.Storage;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Views;



namespace LantaVia.Views;

public partial class MainPage : ContentPage
{
	private readonly LoginAuthViewModel viewModel;

	/// <summary>
	/// One popup instance is reused for every request; it is shown before the OTP call and closed
	/// after it.
	/// </summary>
	private readonly LoadingPopup Popup = new LoadingPopup();

    private readonly ISmallDataStorage smallStorage;

    public MainPage(LoginAuthViewModel viewModel,ISmallDataStorage storeage)
	{

		InitializeComponent();
     
        smallStorage = storeage;
        this.viewModel = viewModel;

		BindingContext = viewModel;

    }

	protected async override void OnAppearing()
	{
        base.OnAppearing();


        string? token = await  smallStorage.GetToken();

        await Task.Delay(1);

        if (token != null)
        {

            await Shell.Current.GoToAsync(AppConstants.COURSE_ROUTE);
        }

    }

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
		base.OnNavigatedTo(args);
	}



	private async void HandleWhenOtpRequestSuccessful()
	{
		// Popup should close for any HTTP response 
		Popup.Close();

		// Only the exact text "OTP Generated" counts as success; a null response or any other text
		// leaves the user on this page.
		if (
				viewModel.LoginOtpResponse != null && 
				viewModel.LoginOtpResponse.success.Equals("OTP Generated")
			)
		{

            if (!Shell.Current.CurrentState.Location.OriginalString.Contains("OtpPage"))
			{

                // The number is read before the field is cleared, then passed to OtpPage under the
                // "PhoneNumber" key.
                string phoneNo = phoneNumber.Text;
                phoneNumber.Text = "";
                phoneNumber.Unfocus();
                await Shell.Current.GoToAsync("//OtpPage", false,

					// Create the Query Dictionary
					new Dictionary<string, object>
					{
							{"PhoneNumber", phoneNo}
					}
                );

            }
            
        }
    }
    private async void OnGetOtpClicked(object sender, EventArgs e)
    {
        // The view model returns "OK" for a valid number and otherwise returns the message shown
        // in the warning.
        string popupResponse = viewModel.ValidatePhoneNumber(phoneNumber.Text);
        if (popupResponse.Equals("OK"))
        {

        
            this.ShowPopup(Popup);
           
            string? OtpResponse = await viewModel.GetOtpForUser(phoneNumber.Text);

            if(OtpResponse != null)
            {

                await Shell.Current.DisplayAlert("Error", OtpResponse ?? "",  "OK");

            }

            Popup.Close();
            HandleWhenOtpRequestSuccessful();
        }
		else
		{
			await Shell.Current.DisplayAlert("Warning", popupResponse, "Ok");
		}
	}


}
