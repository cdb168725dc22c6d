/*
 * Wraps the account, one-time-password and device endpoints of a remote API behind async methods
 * that each return a Resource success or error wrapper instead of throwing. Every request goes
 * through one HttpClient built in the constructor. A success status is deserialized into the
 * method's response type. A failure status is read as an ErrorResponse, run through
 * HandlePreconditionFailed, and reduced to its first error description. Exceptions are logged and
 * turned into an error result whose message goes through ModifyServerError. Some calls also change
 * shared state: GetPersonalInfo and Logout write to the user info container, AskOtp and Logout set
 * flags in small storage, and ClearData deletes the local WebView2 data folder.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Models;
using LantaVia.Extenstions;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ApiService.NetworkServices;

/// <summary>
/// Holds no per-request state besides the injected services and the client, so its methods can be
/// called in any order; only Logout and GetPersonalInfo change the shared user info container.
/// </summary>
public class LoginAndAuthService
{
    private ILogger<LoginAndAuthService> logger;
    private ISmallDataStorage smallStorage;
    private IUserInfoContainer userInfoContainer;
    /// <summary>
    /// Every endpoint method passes a relative path such as "otp-login/" to this client, which is
    /// obtained once per service instance from ApiClient.GetHttpClient.
    /// </summary>
    internal readonly HttpClient client;

    public LoginAndAuthService(ILogger<LoginAndAuthService> logger
    , ISmallDataStorage smallStorage, IUserInfoContainer userInfoContainer)
    {
        this.logger = logger;
        this.smallStorage = smallStorage;
        this.userInfoContainer = userInfoContainer;
        client = ApiClient.GetHttpClient("https://secure.example/api/");
    }

    public async Task<Resource<GenericSuccessResponse>> AskOtp(GetOtpRequest request)
    {
        // Unlike the other methods, which use a default GenericSuccessResponse, the error payload
        // here explicitly carries success "false" so callers reading the payload see a failure.
        var error = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {
            var res = await client.PostAsJsonAsync("otp-login/", request);
            if (res.IsSuccessStatusCode)
            {
                // A success status whose body deserializes to null skips the Success return and
                // falls through to the generic "some error" result below.
                var ret =  await res.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if(ret!= null){
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                // If the error body deserializes to null, an empty ErrorResponse is used instead
                // so HandlePreconditionFailed still runs. If the body is not JSON, or First finds
                // no description, the exception lands in the catch block below.
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<GenericSuccessResponse>.Error(error, firstError.Error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some error");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            logger.LogWarning(ex?.Message ?? "error while getting otp", "error while getting otp");
            // On an exception whose message contains "ASCII", the motherboard-id flag in small
            // storage is set to false and the whole request is re-sent. The retry's result,
            // success or error, is what the caller receives, and the retry passes through this
            // same catch block.
            if (ex!=null && ex.Message.Contains("ASCII"))
            {
                await smallStorage.setDoesMoterboardIdWork(false);
                return await AskOtp(request);
            }
            // The exception message is passed through ModifyServerError; the fixed text is used
            // only when that chain yields null.
            return Resource<GenericSuccessResponse>.Error(error,ex?.Message.ModifyServerError() ?? "error while getting otp");
        }
    }

    public async Task<Resource<ValidateOtpResponse>> ValidateOtp(ValidateOtpRequest request)
    {
        // A default ValidateOtpResponse is the payload of every error result, so callers must
        // check the Resource state rather than the payload's fields.
        var error = new ValidateOtpResponse();
        try
        {
            var res = await client.PostAsJsonAsync("otp-verify/", request);
            if (res.IsSuccessStatusCode)
            {
                var ret = await res.Content.ReadFromJsonAsync<ValidateOtpResponse>();
                if(ret != null){
                    return Resource<ValidateOtpResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<ValidateOtpResponse>.Error(error, firstError.Error_description.First());
            }
            return Resource<ValidateOtpResponse>.Error(error,"some unexpected error");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex?.Message ?? "nothing", "error while validating otp");
            return Resource<ValidateOtpResponse>.Error(error,ex.Message.ModifyServerError() ?? "error while validating otp");
        }
    }

    public async Task<Resource<GenericSuccessResponse>> RegisterDevice(RegisterDeviceModel request)
    {
        var error = new GenericSuccessResponse();
        try
        {
            // Same flow as AskOtp but without the retry: a success status with a null body gives
            // "some unexpected error", and a failure status gives the first server error
            // description.
            var res = await client.PostAsJsonAsync("devices/register/", request);
            if (res.IsSuccessStatusCode)
            {
                var ret = await res.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if(ret != null){
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                // This reads error_description, while most methods here read Error_description;
                // both are members of ErrorResponse.
                return Resource<GenericSuccessResponse>.Error(error, firstError.error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some unexpected error");
        }
        catch (Exception e)
        {
            logger.LogWarning(e.Message ?? "error while registering device", "error while registering device");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ??"error while registering device");
        }
    }


    public async Task<Resource<GenericSuccessResponse>> UnRegisterDevice(UnRegisterDevice request)
    {
        var error = new GenericSuccessResponse();
        try
        {
            // Posts the request as-is to the remove endpoint; the result handling mirrors
            // RegisterDevice.
            var res = await client.PostAsJsonAsync("devices/remove/", request);
            if (res.IsSuccessStatusCode)
            {
                var ret = await res.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if(ret != null){
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<GenericSuccessResponse>.Error(error, firstError.Error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some unexpected error");
        }
        catch (Exception e)
        {
            logger.LogWarning(e.Message ?? "error while unregistering device", "error while unregistering device");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while unregistering device");
        }
    }

    public async Task<Resource<GenericSuccessResponse>> SwitchDevice(SwitchDeviceModel request)
    {
        var error = new GenericSuccessResponse();
        try
        {
            // Posts the request to the switch endpoint; local state is not touched whatever the
            // outcome, so callers update their own device selection.
            var res = await client.PostAsJsonAsync("devices/switch/", request);
            if (res.IsSuccessStatusCode)
            {
                var ret =  await res.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if(ret != null){
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<GenericSuccessResponse>.Error(error, firstError.Error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some unexpected error");
        }
        catch (Exception e)
        {
            logger.LogWarning(e?.Message ?? "error while switch device", "error while switch device");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while switch device");
        }  
    }


    public async Task<Resource<GenericSuccessResponse>> ModifyDevice(ModifyDevice request)
    {
        var error = new GenericSuccessResponse();
        try
        {
            // Only the device id and the two flags are sent, not the whole request. Web defaults
            // camel-case the property names, so Is_active goes out as "is_active", and
            // WhenWritingNull drops any null flag. For example, Is_active true with Is_registered
            // null sends only device_id and is_active.
            var res = await client.PostAsJsonAsync("devices/modify/",
                new { device_id = request.DeviceId, request.Info.Is_active, request.Info.Is_registered },
                new JsonSerializerOptions(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            if (res.IsSuccessStatusCode)
            {
                var ret = await res.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if(ret != null){
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<GenericSuccessResponse>.Error(error, firstError.Error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some unexpected error");
        }
        catch (Exception e)
        {
            logger.LogWarning(e?.Message ?? "error while modifying device", "error while modifying device");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while modifying device");
        }
    }

    public async Task<Resource<UserInfo>> GetPersonalInfo()
    {
        // A UserInfo built with null is the payload of every error result here.
        var res = new UserInfo(null);
        try
        {
            var response = await client.GetAsync("personal-info/");
            if (response.IsSuccessStatusCode)
            {
                var ret = await response.Content.ReadFromJsonAsync<UserInfo>();
                if(ret != null){
                    // The container is updated only when a non-null body arrives, so after any
                    // failure it keeps whatever it held before.
                    userInfoContainer.updateUserInfo(ret);
                    return Resource<UserInfo>.Success(ret);
                }
            }
            else
            {
                var base_response = await response.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = base_response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                // Unlike the other methods, this uses null-conditional access with an empty-string
                // fallback, so a null Error_description yields "" instead of an exception. An
                // empty list still throws in First and is caught below.
                return Resource<UserInfo>.Error(res, firstError?.Error_description?.First()??"");
            }
            return Resource<UserInfo>.Error(res,"some unexpected error");
        }
        catch (Exception e)
        {
            Console.Write(e.Message);
            logger.LogWarning(e?.Message ?? "error while getting pi", "error while getting pi");
            return Resource<UserInfo>.Error(res,e?.Message?.ModifyServerError() ?? "some expected error while getting your data");
        }
    }

    /// <summary>
    /// Runs synchronously and never throws: a missing folder only logs a warning, and any deletion
    /// failure is logged as an error.
    /// </summary>
    public void ClearData()
    {
        try
        {
            // Path to WebView2 folder inside AppDataDirectory
            string webviewFolderPath = Path.Combine(FileSystem.Current.AppDataDirectory, "WebView2");

            logger.LogInformation(webviewFolderPath);

            // Delete the entire folder if it exists
            if (Directory.Exists(webviewFolderPath))
            {
                // Removes the folder and everything under it. If a file in it is locked, the
                // exception is caught below and the folder may be left partly deleted.
                Directory.Delete(webviewFolderPath, recursive: true);
                logger.LogInformation("✅ WebView2 data folder cleared.");
            }
            else
            {
                logger.LogWarning("ℹ\uFE0F WebView2 folder not found; nothing to clear.");
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "⚠\uFE0F Failed to delete WebView2 folder: " + ex.Message);
        }
    }

    public async Task<Resource<GenericSuccessResponse>> Logout()
    {
        var error = new GenericSuccessResponse();
        try
        {
            // The webview-cleared flag and the cookies are reset before the server call, so they
            // stay cleared even if the logout request then fails or throws.
            await smallStorage.setWebviewCleared(false);
            await HttpExtenstions.ClearWebViewCookies();
            var res = await client.PostAsync("logout/", null);
            if (res.IsSuccessStatusCode)
            {
                var ret = (await res.Content.ReadFromJsonAsync<GenericSuccessResponse>());
                if(ret != null){
                    // Local user info is deleted only after the server confirms with a non-null
                    // body. A failed logout keeps it while the cookies are already gone.
                    userInfoContainer.deleteUserInfo();
                    return Resource<GenericSuccessResponse>.Success(ret);
                }
            }
            else
            {
                var response = await res.Content.ReadFromJsonAsync<ErrorResponse>();
                var firstError = response ?? new ErrorResponse();
                await firstError.HandlePreconditionFailed();
                return Resource<GenericSuccessResponse>.Error(error,firstError.Error_description.First());
            }
            return Resource<GenericSuccessResponse>.Error(error,"some unexpected error");
        }
        catch (Exception e)
        {
            logger.LogWarning(e?.Message ?? "error while logout", "error while logout");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while logout");
        }
    }

    public async Task<Resource<GenericSuccessResponse>> SkipThisVersion()
    {
        var error = new GenericSuccessResponse();
        try
        {
            // The response body is not read on success; a success result with success "true" is
            // built locally instead.
            var res = await client.PostAsync("skip-upgrade/", null);
            if (res.IsSuccessStatusCode){
                return Resource<GenericSuccessResponse>.Success(new GenericSuccessResponse{success="true"});
            }
            var response =  await res.Content.ReadFromJsonAsync<ErrorResponse>();
            var firstError = response ?? new ErrorResponse();
            await firstError.HandlePreconditionFailed();
            // Any non-success status, including redirects that the client does not follow, ends
            // here with the first server error description.
            return Resource<GenericSuccessResponse>.Error(error,firstError.error_description.First());
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogWarning(e?.Message ?? "error while skipping this version","error while skipping this version");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while skipping this version");
        }
    }

    public async Task<Resource<GenericSuccessResponse>> SendUserInfo(string fullName, string email)
    {
        var error = new GenericSuccessResponse();
        try
        {
            // The name and email are wrapped in a SendPersonalInfoModel. A success does not
            // refresh the user info container; a later GetPersonalInfo call does that.
            var res = await client.PostAsJsonAsync("edit-personal-info/", new SendPersonalInfoModel
            {
                Name = fullName,
                Email = email
            });
            if (res.IsSuccessStatusCode){
                // As in SkipThisVersion, success is synthesized without reading the body.
                return Resource<GenericSuccessResponse>.Success(new GenericSuccessResponse{success="true"});
            }
            var response =  await res.Content.ReadFromJsonAsync<ErrorResponse>();
            var firstError = response ?? new ErrorResponse();
            await firstError.HandlePreconditionFailed();
            return Resource<GenericSuccessResponse>.Error(error,firstError.error_description.First());
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            logger.LogWarning(e?.Message ?? "edit personal info failed","failed");
            return Resource<GenericSuccessResponse>.Error(error,e?.Message?.ModifyServerError() ?? "error while skipping this version");
        }
    }
}
