using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;

namespace LantaVia.ViewModels;

/// <summary>
/// Checks the phone number typed on MainPage and asks the server to send it an OTP.
/// </summary>
public partial class LoginAuthViewModel(LoginAndAuthService authService) : ObservableObject
{
    [ObservableProperty]
    public partial GenericSuccessResponse? LoginOtpResponse { get; set; }

    /// <summary>
    /// "OK" for a ten-digit number, otherwise the message to show.
    /// </summary>
    public string ValidatePhoneNumber(string? phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return "Please enter your mobile number!";
        if (phoneNumber.Length != 10)
            return "Please enter a 10 digit mobile number!";
        return Regex.IsMatch(phoneNumber, @"^\d+$") ? "OK" : "Invalid phone number";
    }

    /// <summary>
    /// Null when the OTP was sent; otherwise the server's or the connection's error message.
    /// </summary>
    public async Task<string?> GetOtpForUser(string phoneNumber)
    {
        var result = await authService.AskOtp(new GetOtpRequest { username = phoneNumber });
        LoginOtpResponse = result.Data;
        return result.Status == Status.Success ? null : result.Message;
    }
}
