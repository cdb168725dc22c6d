/*
 * Request body for getting an OTP, carrying organization, username, grant type and client
 * credentials; user_type defaults to S.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public class GetOtpRequest
    {
        public string organization_id { get; set; }
        public string username { get; set; }
        public string grant_type { get; set; }
        public string user_type { get; set; } = "S";
        public string client_id { get; set; }
        public string client_secret { get; set; }
    }
}
