namespace LantaVia.ApiService.NetworkModels
{
    /// <summary>
    /// The OTP check's body: the OTP request's fields plus the OTP the user typed.
    /// </summary>
    public class ValidateOtpRequest : GetOtpRequest
    {
        public string otp { get; set; }
    }

    /// <summary>
    /// The OTP check's reply: the bearer token every later call sends.
    /// </summary>
    public class ValidateOtpResponse
    {
        public string access_token { get; set; }
    }
}
