using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ViewModels;

/// <summary>
/// Checks the OTP typed on OtpPage. On success it keeps the token and phone number, then fetches
/// the profile, which stores the ck and saves the profile to the database and the user-info
/// container.
/// </summary>
[QueryProperty(nameof(PhoneNumber), "PhoneNumber")]
public partial class OtpValidationViewModel(LoginAndAuthService authService, ISmallDataStorage smallStorage, DatabaseFactory dbFactory) : ObservableObject
{
    [ObservableProperty]
    public partial string? Otp { get; set; }

    [ObservableProperty]
    public partial string PhoneNumber { get; set; } = "";

    /// <summary>
    /// Each visit starts with an empty OTP field.
    /// </summary>
    public void setup()
    {
        Otp = string.Empty;
    }

    public async Task<bool> ValidateOtp()
    {
        var result = await authService.ValidateOtp(new ValidateOtpRequest { username = PhoneNumber, otp = Otp! });
        if (result.Status != Status.Success || string.IsNullOrEmpty(result.Data.access_token))
        {
            await Shell.Current.DisplayAlert("Error!", result.Message ?? "Invalid OTP", "OK");
            return false;
        }
        await smallStorage.StoreToken(result.Data.access_token);
        smallStorage.storePhoneNumber(PhoneNumber);
        return await HttpExtenstions.FetchUserInfo(authService, smallStorage, dbFactory);
    }

    /// <summary>
    /// Sends a new OTP to the current number; numberChanged tells the user it went to the new one.
    /// </summary>
    public async void ResendOtp(bool numberChanged)
    {
        var result = await authService.AskOtp(new GetOtpRequest { username = PhoneNumber });
        if (result.Status == Status.Success)
            await Shell.Current.DisplayAlert("Information", numberChanged ? $"OTP sent to {PhoneNumber}" : "OTP sent again", "OK");
        else
            await Shell.Current.DisplayAlert("Error!", result.Message ?? "", "OK");
    }
}
