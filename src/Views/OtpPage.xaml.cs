/*
 * OTP entry page that finishes the phone login. Login validates the entered OTP locally, shows a
 * loading popup and awaits the view model's check. It then closes the popup and goes to the course
 * route if the check passed. The isLoaidng flag drops extra taps while a check is running.
 * Changing the number prompts for a new one, validates it, stores it on the view model and resends
 * the OTP with true, while the plain resend passes false.
 */
using LantaVia.Extenstions;
using LantaVia.ViewModels;

using InputKeyboard = Microsoft.Maui.Keyboard;
using LantaVia.Popups;
using System.Text.RegularExpressions;
using LantaVia.Constants;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Views;

namespace LantaVia.Views;

public partial class OtpPage : ContentPage
{

	private readonly OtpValidationViewModel viewModelLocal;

	private readonly LoadingPopup Popup = new LoadingPopup();

    /// <summary>
    /// Set once local validation starts and reset on every exit path after that, including the
    /// outer catch, so a later tap can run again.
    /// </summary>
    private bool isLoaidng = false;
    public OtpPage(OtpValidationViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
        viewModelLocal = viewModel;

    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
        base.OnNavigatedTo(args);
    }

    public async void OnLoginClicked(object sender, EventArgs e)
    {
        try
        {

            // A tap that arrives while a check is still running returns without doing anything.
            if (isLoaidng)
            {
                return;
            }

            // Checks the view model's bound Otp value, not the entry text.
            string popupResponse = ValidateOtp(viewModelLocal.Otp);
            isLoaidng = true;

            if (!popupResponse.Equals("OK"))
            {
                await Shell.Current.DisplayAlert("Error!", popupResponse, "OK");
                isLoaidng = false;
                return;
                // whithhold the api request if popup does not return ok 
            }
            try { 
                // Showing the popup is queued on the UI thread; if queuing throws, the message is
                // logged and the request still goes ahead.
                Dispatcher.Dispatch(
                    () => this.ShowPopup(Popup)
                );
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // On false the popup closes and the page stays as it is, with no alert from here.
            bool isValidOtp = await viewModelLocal.ValidateOtp();

            Dispatcher.Dispatch(
                () => Popup.Close()
            );

            isLoaidng = false;

            if (isValidOtp)
            {

                try
                {
                    MainThread.BeginInvokeOnMainThread(

                            async () =>
                            {
                                await Shell.Current.GoToAsync(AppConstants.COURSE_ROUTE);

                            }
                        );
                }
                catch(Exception ex)
                {
                    await Shell.Current.DisplayAlert("warning", ex.Message, "");
                }
            }

        } catch(Exception ex)
        {
            // A failed request releases the popup and the flag, so a later tap can retry.
            Dispatcher.Dispatch(
                () => Popup.Close()
            );
            isLoaidng = false;
            await Shell.Current.DisplayAlert("warning", ex.Message, "");
        }
    }

    /// <summary>
    /// Checks run in order and the first failure's message is returned: "12345" gets the 10-digit
    /// message, while "12345abcde" passes the length check and gets "Invalid phone number".
    /// </summary>
    static string ValidatePhoneNumber(string? phoneNumber)
    {
        if (phoneNumber == null)
        {
            return "Please enter your mobile number!";
        }
        if (phoneNumber.Length == 0)
        {
            return "Please enter your mobile number!";
        }
        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            return "Please enter your mobile number!";
        }
        if (phoneNumber.Length != 10)
        {
            return "Please enter a 10 digit mobile number!";
        }
        if (!Regex.IsMatch(phoneNumber, @"^\d+$"))
        {
            return "Invalid phone number";
        }
        return "OK";
    }



    /// <summary>
    /// Only presence and length are checked, so any four characters pass: "12a4" returns "OK",
    /// while "123" returns the 4-digit message.
    /// </summary>
    static string ValidateOtp(string? Otp)
    {
        if (Otp == null)
        {
            return "Please enter OTP!";
        }
        if (Otp.Length == 0)
        {
            return "Please enter OTP!";
        }
        if (string.IsNullOrWhiteSpace(Otp))
        {
            return "Please enter OTP!";
        }
        if (Otp.Length != 4)
        {
            return "Please enter a 4 digit OTP!";
        }
        return "OK";
    }





    public async void OnChangePhoneNumberClicked(object sender, EventArgs e)
    {
        if (sender != null) { 
            await (sender as View).AddAnimation(Color.FromRgb(230, 230, 231), Color.FromRgb(238, 238, 238));

            string contact = await DisplayPromptAsync(
                                        title: "Change Mobile Number",
                                        message: "Enter new phone number",
                                        accept: "OK",
                                        cancel: "Cancel",
                                        placeholder: null,
                                        maxLength: 10,
                                        keyboard: InputKeyboard.Numeric
                                        );

            // A null result means the prompt was cancelled.
            if(contact == null)
            {
                return;
            }

            if (contact is not null && contact.Trim().Length == 0)
            {
                await Shell.Current.DisplayAlert("Error!", "Empty phone number not allowed", "OK");
                return;
            }

            if (contact is not null && contact.Trim().Length > 0)
            {
                // Validation sees the untrimmed text, so " 123456789" is 10 characters long but
                // fails the digit check.
                string popupResponse = ValidatePhoneNumber(contact);

                if (!popupResponse.Equals("OK"))
                {
                    await Shell.Current.DisplayAlert("Error!", popupResponse, "OK");
                    return;
                }
                viewModelLocal.PhoneNumber = contact;
                viewModelLocal.ResendOtp(true);
            }

        }

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs the view model's setup each time the page appears.
        viewModelLocal.setup();
    }

    async void OnBackButtonPressed(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("//MainPage");
    }

    public void ResendOtp(object sender, EventArgs e)
    {
        viewModelLocal.ResendOtp(false);
    }

    private void OtpEntry_Loaded(object sender, EventArgs e)
    {
        // Focuses the OTP entry as soon as it loads.
        OtpEntry.Focus();
    }
}
