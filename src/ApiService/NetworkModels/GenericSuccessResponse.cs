/*
 * Response with a single success value, typed as a string rather than a bool.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LantaVia.ApiService.NetworkModels
{
    public class GenericSuccessResponse
    {
        public string success { get; set; }
    }
}
