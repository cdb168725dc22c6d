/*
 * Holds one account activity entry as five strings, each starting with a fixed non-empty default
 * value.
 */
namespace LantaVia.ApiService.NetworkModels;

public class AccountActivityModel
{
    public string DateTime { get; set; } = "18 may 2024 6:14 AM";
    public string Location { get; set; } = "Noida, India";
    public string DeviceName { get; set; } = "Prj Lenovo";
    public string IPAddress { get; set; } = "203.0.113.31";
    public string Activity { get; set; } = "Login";
}
