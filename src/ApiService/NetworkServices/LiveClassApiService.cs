/*
 * Fetches the live class list from the remote API and wraps each outcome in a Resource rather than
 * throwing. A null id lists all classes, while a given id filters by course. Failed responses go
 * through token-logout handling and error-body parsing before the message is built.
 */
using System.Net.Http.Json;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

public class LiveClassApiService
{
    readonly ISmallDataStorage storage;
    readonly DatabaseFactory dbFactory;

    internal readonly HttpClient client;

    public LiveClassApiService(ISmallDataStorage storage, DatabaseFactory dbFactory)
    {
        this.storage = storage;
        this.dbFactory = dbFactory;
        client = ApiClient.GetHttpClient("https://api.portal.example/api/");
    }

    public async Task<Resource<LiveClassList>> GetLiveClassesList(string? id = null)
    {
        // This empty list is the payload for every error result, so callers always get a list.
        LiveClassList list = new() { Live_class_list = [] };
        try
        {
            HttpResponseMessage response =
                id == null
                    ? await client.GetAsync("live-classes/")
                    : await client.GetAsync($"live-classes/?course_id={id}");
            if (response.IsSuccessStatusCode)
            {
                LiveClassList? result = await response.Content.ReadFromJsonAsync<LiveClassList>();
                if (result is not null)
                    return Resource<LiveClassList>.Success(result);
                // A success status whose JSON body reads as null is still reported as an error.
                return Resource<LiveClassList>.Error(list, "some error");
            }

            await HttpExtenstions.LogoutUserIfInvalidToken(response, storage, dbFactory);
            // A missing error body falls back to a default ErrorResponse, so the description
            // lookup below still works.
            ErrorResponse errorResponse =
                (await response.Content.ReadFromJsonAsync<ErrorResponse>()) ?? new ErrorResponse();
            await errorResponse.HandlePreconditionFailed();
            return Resource<LiveClassList>.Error(
                list,
                response.GetLogoutMessage(
                    errorResponse.Error_description?.FirstOrDefault() ?? "something went wrong"
                )
            );
        }
        catch (Exception e)
        {
            // Exceptions from the request or from reading the JSON end up here.
            return Resource<LiveClassList>.Error(list, e.Message.ModifyServerError());
        }
    }

}
