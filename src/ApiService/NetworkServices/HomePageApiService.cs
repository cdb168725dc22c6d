/*
 * Fetches dashboard, notification, device, announcement and external-auth data from a REST API and
 * posts notification dismissals, wrapping each outcome in a Resource of the expected model. Every
 * method takes the same path: send a request on the shared client, then deserialize the JSON body
 * on a success status. On a failure status it runs the invalid-token logout check, parses an
 * ErrorResponse, runs precondition handling and builds the user message with GetLogoutMessage.
 * Exceptions become Error results whose text passes through ModifyServerError. Error results
 * always carry a freshly built empty model rather than null.
 */
using System.Net.Http.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

public class HomePageApiService(ISmallDataStorage storage,DatabaseFactory dbFactory)
{
    /// <summary>
    /// Every method below passes a relative path such as "devices/", so the client from
    /// ApiClient.GetHttpClient must resolve those paths against the address given here.
    /// </summary>
    internal readonly HttpClient client =  ApiClient.GetHttpClient("https://msecure.example/api/");
    /// <summary>
    /// Used only as an argument to LogoutUserIfInvalidToken when a request comes back with a
    /// failure status.
    /// </summary>
    private readonly ISmallDataStorage _sstore = storage;
    private readonly DatabaseFactory _dbFactory = dbFactory;

    /// <summary>
    /// Returns Success with the deserialized body. A success status whose body deserializes to null
    /// falls through to the generic "some error" result. The empty modal is returned as data on
    /// every failure, so callers never receive a null model.
    /// </summary>
    public async Task<Resource<DashboardModal>> GetDashboardData()
    {
        DashboardModal modal = new DashboardModal();
        try
        {
            var response = await client.GetAsync("student/dashboard/");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<DashboardModal>();
                if (result != null)
                {
                    return Resource<DashboardModal>.Success(result);
                }
            }
            else
            {
                // The logout check runs before the body is read, so it acts on the status code
                // even when the error body later turns out to be unreadable.
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                // A body that deserializes to null is replaced by an empty ErrorResponse. Its
                // Error_description is then not set here, so the message below falls back to
                // "something went wrong". If Error_description is ["Token expired"], "Token
                // expired" is passed instead.
                ErrorResponse err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                // Only the first description entry is used. Any further entries are dropped before
                // GetLogoutMessage builds the final text from it and the response.
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
           
                return Resource<DashboardModal>.Error(modal, emessage);
            }
        
            // Reached only when the status was successful but the body deserialized to null.
            return Resource<DashboardModal>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            // Catches transport failures and malformed JSON from either ReadFromJsonAsync call. A
            // broken error body therefore lands here rather than in the failure branch.
            return Resource<DashboardModal>.Error(modal, e.Message.ModifyServerError());
        }
    }


    /// <summary>
    /// Uses the same flow as GetDashboardData against "notifications/", and also writes any
    /// exception message to the console before returning it.
    /// </summary>
    public async Task<Resource<NotificationsModel>> GetNotifications()
    {
        NotificationsModel modal = new NotificationsModel();
        try
        {
            var response = await client.GetAsync("notifications/");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<NotificationsModel>();
                if (result != null)
                {
                    return Resource<NotificationsModel>.Success(result);
                }
            }
            else
            {
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                ErrorResponse err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<NotificationsModel>.Error(modal, emessage);
            }
        
            return Resource<NotificationsModel>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return Resource<NotificationsModel>.Error(modal, e.Message.ModifyServerError());
        }
    }

    /// <summary>
    /// Uses the same request, error and exception flow as GetNotifications, reading the device list
    /// from "devices/".
    /// </summary>
    public async Task<Resource<DeviceChanges>> GetRegisteredDevices()
    {
        DeviceChanges modal = new DeviceChanges();
        try
        {
            var response = await client.GetAsync("devices/");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<DeviceChanges>();
                if (result != null)
                {
                    return Resource<DeviceChanges>.Success(result);
                }
            }
            else
            {
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                ErrorResponse err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<DeviceChanges>.Error(modal, emessage);
            }
        
            return Resource<DeviceChanges>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return Resource<DeviceChanges>.Error(modal, e.Message.ModifyServerError());
        }
    }


    /// <summary>
    /// NotificationID is inserted into the path without encoding, so "42" posts to
    /// "notifications/42/dismiss/". The POST carries no request content, and the reply is read as a
    /// GenericSuccessResponse.
    /// </summary>
    public async Task<Resource<GenericSuccessResponse>> MarkNotificationRead(string NotificationID)
    {
        var dbInstance = await _dbFactory.GetDatabaseInstance(null, null);
        var modal = new GenericSuccessResponse();
        try
        {
            // Passing null as the content sends a POST with no body; the identifier in the path is
            // all the endpoint receives.
            var response = await client.PostAsync($"notifications/{NotificationID}/dismiss/", null);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (result != null)
                {
                
                    return Resource<GenericSuccessResponse>.Success(result);
                }
            }
            else
            {
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                ErrorResponse err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<GenericSuccessResponse>.Error(modal, emessage);
            }
        
            return Resource<GenericSuccessResponse>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return Resource<GenericSuccessResponse>.Error(modal, e.Message.ModifyServerError());
        }
    }
    
    /// <summary>
    /// Uses the same flow as GetDashboardData against "announcements/", without console output on
    /// exceptions.
    /// </summary>
    public async Task<Resource<OnlyAnnouncements>> GetAnnouncementData()
    {
        var modal = new OnlyAnnouncements();
        try
        {
            var response = await client.GetAsync("announcements/");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<OnlyAnnouncements>();
                if (result != null)
                {
                    return Resource<OnlyAnnouncements>.Success(result);
                }
            }
            else
            {
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                var err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<OnlyAnnouncements>.Error(modal, emessage);
            }
        
            return Resource<OnlyAnnouncements>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            return Resource<OnlyAnnouncements>.Error(modal, e.Message.ModifyServerError());
        }
    }


    /// <summary>
    /// Requests "external-auth/" and returns the parsed ExternalAuthResponseModel. On failure it
    /// follows the same logout, precondition and message handling as the other methods.
    /// </summary>
    public async Task<Resource<ExternalAuthResponseModel>> GetExternalAuthToken()
    {
        var modal = new ExternalAuthResponseModel();
        try
        {
            var response = await client.GetAsync("external-auth/");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<ExternalAuthResponseModel>();
                if (result != null)
                {
                    return Resource<ExternalAuthResponseModel>.Success(result);
                }
            }
            else
            {
                await response.LogoutUserIfInvalidToken(_sstore, _dbFactory);
                ErrorResponse err = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await err.HandlePreconditionFailed();
                string emessage = response.GetLogoutMessage(err.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<ExternalAuthResponseModel>.Error(modal, emessage);
            }
        
            return Resource<ExternalAuthResponseModel>.Error(modal, "some error");
        }
        catch (Exception e)
        {
            // Like the dashboard and announcement methods, the exception message is returned
            // without being written to the console.
            return Resource<ExternalAuthResponseModel>.Error(modal, e.Message.ModifyServerError());
        }
    }
}
