/*
 * Sends client events, error reports and visit logs to the API, and uploads zipped log files.
 * Requests go through one HttpClient per instance, whose relative paths resolve against a fixed
 * base address; only UploadLogFiles uses a separate, fresh client. The async void event methods
 * post and keep no result. The Resource-returning methods turn each outcome into Success or Error:
 * a parsed body succeeds, while a null body, an error status or an exception yields an error
 * message. Except in UploadLogFiles, an error status makes the body be read as an ErrorResponse,
 * and HandlePreconditionFailed is awaited on it before the method returns.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Models;
using LantaVia.Extenstions;

namespace LantaVia.ApiService.NetworkServices;

public class UserLogApiService
{
    /// <summary>
    /// Built once per service instance. The trailing slash on the base address keeps its /api/
    /// segment when a relative path such as log-activity/ is joined to it; without it, that segment
    /// would be replaced.
    /// </summary>
    internal readonly HttpClient client = ApiClient.GetHttpClient("https://api.example/api/");


    /// <summary>
    /// Declared async void, so callers cannot await it or see its outcome, and the empty catch
    /// keeps any exception from escaping.
    /// </summary>
    public async void VideoPlayerEvents(VideoLogModel request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {
            // Four event methods post to this same path; they differ only in the model type sent.
            HttpResponseMessage response = await client.PostAsJsonAsync("log-activity/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                // A parsed body ends the method here. A JSON null body falls through to the same
                // end, so both cases take no further action.
                if (responseObj is not null)
                    return;
            }
            else
            {
                // A body that reads as null becomes an empty ErrorResponse, so
                // HandlePreconditionFailed always gets an instance; a body that is not JSON throws
                // into the catch instead.
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Follows the same flow as VideoPlayerEvents, posting a FolderLogModel to the shared activity
    /// path.
    /// </summary>
    public async void FolderEvent(FolderLogModel request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {

            HttpResponseMessage response = await client.PostAsJsonAsync("log-activity/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (responseObj is not null)
                    return;
            }
            else
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Follows the same flow as VideoPlayerEvents, posting a VideoDownloadStartLogModel.
    /// </summary>
    public async void VideoDownloadStartEvent(VideoDownloadStartLogModel request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {
            HttpResponseMessage response = await client.PostAsJsonAsync("log-activity/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (responseObj is not null)
                    return;
            }
            else
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Follows the same flow as VideoPlayerEvents, posting a StudyMaterialLogModel.
    /// </summary>
    public async void StudyMaterialEvents(StudyMaterialLogModel request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {

            HttpResponseMessage response = await client.PostAsJsonAsync("log-activity/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (responseObj is not null)
                    return;
            }
            else
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Unlike the event methods, this returns a Task, so callers can await its completion; it still
    /// reports no result and swallows exceptions.
    /// </summary>
    public async Task RecordError(RecordErrorModel request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {
            // Error reports go to their own path rather than the activity one.
            HttpResponseMessage response = await client.PostAsJsonAsync("record-error/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (responseObj is not null)
                    return;
            }
            else
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }

        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Posts to the devices path. The serialized request carries the At, Event and Data properties
    /// generated on AnomalyRequest.
    /// </summary>
    public async void AnomalyReporter(AnomalyRequest request)
    {
        GenericSuccessResponse responseModel = new GenericSuccessResponse
        {
            success = "false"
        };
        try
        {
            HttpResponseMessage response = await client.PostAsJsonAsync("devices/ad/", request);
            if (response.IsSuccessStatusCode)
            {
                var responseObj = await response.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                if (responseObj is not null)
                    return;
            }
            else
            {
                var errorResponse = await response.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await errorResponse.HandlePreconditionFailed();
            }
        }
        catch (Exception ex)
        {
        }
    }

    public async Task<Resource<UploadZipPresignedResponse>> GetFileUploadPresignedUrl()
    {
        // This empty instance is the data in every Error result below, so callers never receive
        // null data.
        UploadZipPresignedResponse? responseData = new UploadZipPresignedResponse();
        try
        {
            // Passing null content sends a POST with no body.
            var result = await client.PostAsync("generate-log-presigned-url/", null);
            if (result.IsSuccessStatusCode)
            {
                var response = await result.Content.ReadFromJsonAsync<UploadZipPresignedResponse>();

                if (response is not null)
                    return Resource<UploadZipPresignedResponse>.Success(response);
                else
                    return Resource<UploadZipPresignedResponse>.Error(responseData, "some error");
            }
            else
            {
                var response = await result.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
                await response.HandlePreconditionFailed();
                // Uses the first entry of Error_description as the message, or the fallback text
                // when that list is null or empty; GetLogoutMessage then builds the final message
                // from the response and that text.
                string errorMessage = result.GetLogoutMessage(response.Error_description?.FirstOrDefault() ?? "something went wrong");
                return Resource<UploadZipPresignedResponse>.Error(responseData, errorMessage);
            }
        }
        catch (Exception ex)
        {
            // Network faults and unreadable JSON both land here, with the exception text passed
            // through ModifyServerError.
            return Resource<UploadZipPresignedResponse>.Error(responseData, ex.Message.ModifyServerError());
        }
    }

    /// <summary>
    /// fileUrl is a local file path, opened with File.OpenRead. uploadUrl must be absolute, because
    /// the new client below has no base address.
    /// </summary>
    public async Task<Resource<bool>> UploadLogFiles(string fileUrl, string uploadUrl)
    {
        try
        {
            // None of the shared client's configuration applies to this PUT. Both the client and
            // the file stream are disposed when the block ends.
            using (var httpClient = new HttpClient())
            await using (var fileStream = File.OpenRead(fileUrl))
            {
                var content = new StreamContent(fileStream);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                // The length is set from the file size, so the PUT declares an exact content
                // length.
                content.Headers.ContentLength = fileStream.Length;

                var response = await httpClient.PutAsync(uploadUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    return Resource<bool>.Success(true);
                }
                else
                {
                    // The status name becomes the message, for example "Forbidden" for 403.
                    return Resource<bool>.Error(false, response.StatusCode.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            // A missing file throws FileNotFoundException on open and is reported here, with the
            // raw exception message and no ModifyServerError.
            return Resource<bool>.Error(false, ex.Message);
        }
    }
    /// <summary>
    /// Records a visit log on the server.
    /// </summary>
    public Task<Resource<GenericSuccessResponse>> PostUserLog(UserLog userLog) =>
        SendUserLog(client.PostAsJsonAsync("user-log/", userLog));

    /// <summary>
    /// Updates the visit log with this id, for example its upload status.
    /// </summary>
    public Task<Resource<GenericSuccessResponse>> PutUserLog(string userLogDetailId, UserLog userLog) =>
        SendUserLog(client.PutAsJsonAsync($"user-log/{userLogDetailId}/", userLog));

    /// <summary>
    /// Asks where the zipped logs of the visit log with this id are to be put.
    /// </summary>
    public async Task<Resource<UploadZipPresignedResponse>> GetUserLogUploadUrl(string userLogDetailId, UploadZipRequest request)
    {
        // Returned as the data in every Error result, as in GetFileUploadPresignedUrl.
        var responseData = new UploadZipPresignedResponse();
        try
        {
            // The id is placed in the path, so it must not itself contain a slash.
            var result = await client.PostAsJsonAsync($"user-log/{userLogDetailId}/upload-url/", request);
            if (result.IsSuccessStatusCode)
            {
                var response = await result.Content.ReadFromJsonAsync<UploadZipPresignedResponse>();
                // A JSON null body counts as an error, just as a failed status does.
                return response is not null ? Resource<UploadZipPresignedResponse>.Success(response) : Resource<UploadZipPresignedResponse>.Error(responseData, "some error");
            }
            var error = await result.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
            await error.HandlePreconditionFailed();
            // Builds the message the same way as GetFileUploadPresignedUrl: the first error
            // description or the fallback text, passed to GetLogoutMessage.
            return Resource<UploadZipPresignedResponse>.Error(responseData, result.GetLogoutMessage(error.Error_description?.FirstOrDefault() ?? "something went wrong"));
        }
        catch (Exception ex)
        {
            return Resource<UploadZipPresignedResponse>.Error(responseData, ex.Message.ModifyServerError());
        }
    }

    /// <summary>
    /// Receives a request that the caller has already started. Awaiting it inside the try means its
    /// faults are caught here, which lets PostUserLog and PutUserLog share one response mapping.
    /// </summary>
    private static async Task<Resource<GenericSuccessResponse>> SendUserLog(Task<HttpResponseMessage> send)
    {
        var responseData = new GenericSuccessResponse();
        try
        {
            var result = await send;
            if (result.IsSuccessStatusCode)
            {
                var response = await result.Content.ReadFromJsonAsync<GenericSuccessResponse>();
                // Success needs both a success status and a non-null parsed body.
                return response is not null ? Resource<GenericSuccessResponse>.Success(response) : Resource<GenericSuccessResponse>.Error(responseData, "some error");
            }
            var error = await result.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
            await error.HandlePreconditionFailed();
            // An error status first awaits HandlePreconditionFailed, then returns the first error
            // description or the fallback text as the message.
            return Resource<GenericSuccessResponse>.Error(responseData, result.GetLogoutMessage(error.Error_description?.FirstOrDefault() ?? "something went wrong"));
        }
        catch (Exception ex)
        {
            // Exceptions from the send or from JSON parsing become an Error, so no exception
            // reaches the caller.
            return Resource<GenericSuccessResponse>.Error(responseData, ex.Message.ModifyServerError());
        }
    }
}
