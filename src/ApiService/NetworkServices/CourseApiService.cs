/*
 * Wraps a set of course-related HTTP endpoints so that callers always get a Resource result
 * instead of a raw response or an exception. Every public method follows the same path: send one
 * request through the shared client, then on a success status parse the JSON body and return
 * Success. On a non-success status it runs the token logout check, parses an ErrorResponse, awaits
 * HandlePreconditionFailed and returns Error with a derived message. Any thrown exception is
 * logged and returned as Error, so no method rethrows to its caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LantaVia.ApiService.NetworkModels;
using LantaVia.Models;
using LantaVia.Extenstions;
using LantaVia.Factory;
using LantaVia.Storage;

namespace LantaVia.ApiService.NetworkServices;

/// <summary>
/// Requests are independent of one another and need no call order, because the class holds no state
/// beyond its constructor-injected dependencies and the single client.
/// </summary>
public class CourseApiService
{
	/// <summary>
	/// Passed together with dbFactory to LogoutUserIfInvalidToken on every non-success response,
	/// and used nowhere else in this class.
	/// </summary>
	private ISmallDataStorage storage;

	private DatabaseFactory dbFactory;

	private ILogger<CourseApiService> logger;

	/// <summary>
	/// Built once per service instance and shared by all methods, so every relative path below is
	/// resolved against the base address given in the constructor.
	/// </summary>
	internal readonly HttpClient client;

	/// <summary>
	/// Performs no network work; the first request happens only when one of the async methods is
	/// awaited.
	/// </summary>
	public CourseApiService(ISmallDataStorage storage, DatabaseFactory dbFactory, ILogger<CourseApiService> logger)
	{
		this.storage = storage;
		this.dbFactory = dbFactory;
		this.logger = logger;
		client = ApiClient.GetHttpClient("https://media-api.example/api/");
	}

	/// <summary>
	/// Posts the request as JSON and returns the parsed FileDownloadModel on success.
	/// </summary>
	public async Task<Resource<FileDownloadModel>> GetFileDetailsForDownload(FileDownloadRequestModel request)
	{
		// Every Error result carries this fresh default instance rather than null, so callers can
		// read the payload without a null check even on failure.
		FileDownloadModel data = new FileDownloadModel();
		try
		{
			// Any transport failure, such as DNS, a timeout or a refused connection, throws here
			// and is turned into an Error result by the catch block.
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("generate-presigned-url/", request);
			if (httpResponse.IsSuccessStatusCode)
			{
				FileDownloadModel fileDownloadModel = await httpResponse.Content.ReadFromJsonAsync<FileDownloadModel>();
				// ReadFromJsonAsync returns null when the body is the JSON literal null; that case
				// skips Success and falls through to the generic error.
				if (fileDownloadModel != null)
				{
					return Resource<FileDownloadModel>.Success(fileDownloadModel);
				}
			}
			else
			{
				// Runs before the error body is read, so the logout check still happens even if
				// the error body later fails to parse and control jumps to the catch block.
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				// The fallback covers only a JSON null body; a non-JSON error body, for example
				// HTML from a proxy, throws JsonException here and is handled by the catch block
				// instead.
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				// Awaited before the message is built, so whatever it does completes before this
				// method returns.
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				// The message text is the first Error_description entry, or the literal fallback
				// when that list is null or empty, and GetLogoutMessage decides the final text
				// with the response in hand. For example, a 400 whose body has Error_description
				// ["Invalid id"] passes "Invalid id" in.
				return Resource<FileDownloadModel>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			// Reached only on a success status whose body parsed to null.
			return Resource<FileDownloadModel>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			// Exceptions are logged at Information level with a short tag that identifies the
			// method; the user-facing message comes from ModifyServerError, not from the log.
			logger.LogInformation(ex, "getFdFD");
			return Resource<FileDownloadModel>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Fetches the full course list with a GET to a fixed path; it has no parameters, so the result
	/// depends only on the server and the client's headers.
	/// </summary>
	public async Task<Resource<CoursesList>> GetCoursesList()
	{
		CoursesList data = new CoursesList();
		try
		{
			HttpResponseMessage httpResponse = await client.GetAsync("courses/");
			if (httpResponse.IsSuccessStatusCode)
			{
				CoursesList coursesList = await httpResponse.Content.ReadFromJsonAsync<CoursesList>();
				if (coursesList != null)
				{
					return Resource<CoursesList>.Success(coursesList);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<CoursesList>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<CoursesList>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "getCD");
			return Resource<CoursesList>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// UrlPath is passed to GetAsync unchanged, so callers must give either a path relative to the
	/// client's base address or a full absolute URI, which HttpClient uses as is.
	/// </summary>
	public async Task<Resource<CourseDetailsModel>> GetCoursesDetails(string UrlPath)
	{
		CourseDetailsModel data = new CourseDetailsModel();
		try
		{
			HttpResponseMessage httpResponse = await client.GetAsync(UrlPath);
			if (httpResponse.IsSuccessStatusCode)
			{
				// Prints the raw body to the console before it is parsed; GetAsync buffers the
				// whole body by default, so the second read below still sees the complete JSON.
				Console.WriteLine(await httpResponse.Content.ReadAsStringAsync());
				CourseDetailsModel courseDetailsModel = await httpResponse.Content.ReadFromJsonAsync<CourseDetailsModel>();
				if (courseDetailsModel != null)
				{
					return Resource<CourseDetailsModel>.Success(courseDetailsModel);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<CourseDetailsModel>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<CourseDetailsModel>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "getCourseD");
			return Resource<CourseDetailsModel>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Reads the expiry-extension status for one video; videoId is spliced into the path without
	/// escaping, so it must already be URL-safe.
	/// </summary>
	public async Task<Resource<CourseItemExpiryExtensionStatus>> GetCourseExpiryDetails(string videoId)
	{
		CourseItemExpiryExtensionStatus data = new CourseItemExpiryExtensionStatus();
		try
		{
			// For videoId "abc" the request goes to "videos/abc/expiry-extend-request-detail/"
			// relative to the base address.
			HttpResponseMessage httpResponse = await client.GetAsync("videos/" + videoId + "/expiry-extend-request-detail/");
			if (httpResponse.IsSuccessStatusCode)
			{
				CourseItemExpiryExtensionStatus courseItemExpiryExtensionStatus = await httpResponse.Content.ReadFromJsonAsync<CourseItemExpiryExtensionStatus>();
				if (courseItemExpiryExtensionStatus != null)
				{
					return Resource<CourseItemExpiryExtensionStatus>.Success(courseItemExpiryExtensionStatus);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<CourseItemExpiryExtensionStatus>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<CourseItemExpiryExtensionStatus>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "getCourseExpiryDetails");
			return Resource<CourseItemExpiryExtensionStatus>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Posts the reason object as JSON to ask for an extension; the path is built from videoId in
	/// the same way as in GetCourseExpiryDetails.
	/// </summary>
	public async Task<Resource<ExtendCourseItemAccessReply>> RequestExtendCourseItem(string videoId, RequestExtentionReason reason)
	{
		ExtendCourseItemAccessReply data = new ExtendCourseItemAccessReply();
		try
		{
			// For videoId "abc" this posts to "course-item/abc/expiry-extend/".
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("course-item/" + videoId + "/expiry-extend/", reason);
			if (httpResponse.IsSuccessStatusCode)
			{
				ExtendCourseItemAccessReply extendCourseItemAccessReply = await httpResponse.Content.ReadFromJsonAsync<ExtendCourseItemAccessReply>();
				if (extendCourseItemAccessReply != null)
				{
					return Resource<ExtendCourseItemAccessReply>.Success(extendCourseItemAccessReply);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<ExtendCourseItemAccessReply>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<ExtendCourseItemAccessReply>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "requestExtendCourseItem");
			return Resource<ExtendCourseItemAccessReply>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Posts the metadata request and returns the server's GenerateMetadataResponse.
	/// </summary>
	public async Task<Resource<GenerateMetadataResponse>> GenerateMetadata(GenerateVideoMetadataRequest request)
	{
		GenerateMetadataResponse data = new GenerateMetadataResponse();
		try
		{
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("generate-video-metadata/", request);
			if (httpResponse.IsSuccessStatusCode)
			{
				GenerateMetadataResponse generateMetadataResponse = await httpResponse.Content.ReadFromJsonAsync<GenerateMetadataResponse>();
				if (generateMetadataResponse != null)
				{
					return Resource<GenerateMetadataResponse>.Success(generateMetadataResponse);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<GenerateMetadataResponse>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<GenerateMetadataResponse>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "requestExtendCourseItem");
			return Resource<GenerateMetadataResponse>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Differs from GenerateMetadata only in the endpoint path; the request and response types and
	/// the error handling are the same.
	/// </summary>
	public async Task<Resource<GenerateMetadataResponse>> GenerateDownloadMetadata(GenerateVideoMetadataRequest request)
	{
		GenerateMetadataResponse data = new GenerateMetadataResponse();
		try
		{
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("generate-download-metadata/", request);
			if (httpResponse.IsSuccessStatusCode)
			{
				GenerateMetadataResponse generateMetadataResponse = await httpResponse.Content.ReadFromJsonAsync<GenerateMetadataResponse>();
				if (generateMetadataResponse != null)
				{
					return Resource<GenerateMetadataResponse>.Success(generateMetadataResponse);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<GenerateMetadataResponse>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<GenerateMetadataResponse>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "requestExtendCourseItem");
			return Resource<GenerateMetadataResponse>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Fetches the mains-practice details for a course by splicing courseId into the path.
	/// </summary>
	public async Task<Resource<MainsTestPracticeModel>> GetMainsTestPracticeDetail(string courseId)
	{
		MainsTestPracticeModel data = new MainsTestPracticeModel();
		try
		{
			// For courseId "42" this requests "courses/42/mains-practice/".
			HttpResponseMessage httpResponse = await client.GetAsync("courses/" + courseId + "/mains-practice/");
			if (httpResponse.IsSuccessStatusCode)
			{
				MainsTestPracticeModel mainsTestPracticeModel = await httpResponse.Content.ReadFromJsonAsync<MainsTestPracticeModel>();
				if (mainsTestPracticeModel != null)
				{
					return Resource<MainsTestPracticeModel>.Success(mainsTestPracticeModel);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<MainsTestPracticeModel>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<MainsTestPracticeModel>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "requestExtendCourseItem");
			return Resource<MainsTestPracticeModel>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Uploads a local file as multipart form data; a missing or unreadable path makes
	/// File.OpenRead throw, and that exception is returned as an Error result through the catch
	/// block.
	/// </summary>
	public async Task<Resource<UploadMainsPracticeResponse>> UploadMainsPracticeFile(string filePath)
	{
		UploadMainsPracticeResponse data = new UploadMainsPracticeResponse();
		try
		{
			using MultipartFormDataContent form = new MultipartFormDataContent();
			// Only the final path segment is sent as the form file name, so "/tmp/ans.pdf" is sent
			// as "ans.pdf".
			string fileName = Path.GetFileName(filePath);
			using FileStream fileStream = File.OpenRead(filePath);
			using StreamContent content = new StreamContent(fileStream);
			// The part is always labelled application/pdf, whatever the file's extension or real
			// contents.
			content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/pdf");
			// The form field name "file" is the key under which the server receives the upload.
			form.Add(content, "file", fileName);
			// The using declarations keep the form, stream and content alive until the method
			// exits, which is after the request has finished sending the file.
			HttpResponseMessage httpResponse = await client.PostAsync("mains-practice/upload-file/", form);
			if (httpResponse.IsSuccessStatusCode)
			{
				UploadMainsPracticeResponse uploadMainsPracticeResponse = await httpResponse.Content.ReadFromJsonAsync<UploadMainsPracticeResponse>();
				if (uploadMainsPracticeResponse != null)
				{
					return Resource<UploadMainsPracticeResponse>.Success(uploadMainsPracticeResponse);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				// Uses the same error path as the other methods, but with an upload-specific
				// fallback text when the server supplies no Error_description.
				return Resource<UploadMainsPracticeResponse>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "file upload failed"));
			}
			return Resource<UploadMainsPracticeResponse>.Error(data, "file upload failed");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "uploadFile");
			return Resource<UploadMainsPracticeResponse>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Posts the file model as JSON to remove an upload made earlier, and returns a
	/// GenericSuccessResponse on success.
	/// </summary>
	public async Task<Resource<GenericSuccessResponse>> DeleteUploadedMainsPracticeFile(DeleteFileModel fileModel)
	{
		GenericSuccessResponse data = new GenericSuccessResponse();
		try
		{
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("mains-practice/delete-uploaded-file/", fileModel);
			if (httpResponse.IsSuccessStatusCode)
			{
				GenericSuccessResponse genericSuccessResponse = await httpResponse.Content.ReadFromJsonAsync<GenericSuccessResponse>();
				if (genericSuccessResponse != null)
				{
					return Resource<GenericSuccessResponse>.Success(genericSuccessResponse);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<GenericSuccessResponse>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "deleting file failed"));
			}
			return Resource<GenericSuccessResponse>.Error(data, "deleting file failed");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "delete file");
			return Resource<GenericSuccessResponse>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Fetches the MCQ test list for one course; for courseId "42" the path is
	/// "courses/42/mcq-test/".
	/// </summary>
	public async Task<Resource<McqTestList>> GetMcqTestList(string courseId)
	{
		McqTestList data = new McqTestList();
		try
		{
			HttpResponseMessage httpResponse = await client.GetAsync("courses/" + courseId + "/mcq-test/");
			if (httpResponse.IsSuccessStatusCode)
			{
				McqTestList mcqTestList = await httpResponse.Content.ReadFromJsonAsync<McqTestList>();
				if (mcqTestList != null)
				{
					return Resource<McqTestList>.Success(mcqTestList);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<McqTestList>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "something went wrong"));
			}
			return Resource<McqTestList>.Error(data, "something went wrong");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "GetMcqTestList");
			return Resource<McqTestList>.Error(data, ex.Message.ModifyServerError());
		}
	}

	/// <summary>
	/// Posts the answer form as JSON to a path that ends with courseId; for courseId "42" it goes
	/// to "mains-practice/submit-answer/42/". The trailing slash is kept like every other path
	/// here.
	/// </summary>
	public async Task<Resource<GenericSuccessResponse>> SubmitMainsTestPracticeForm(SubmitMainsPracticeForm formModel, string courseId)
	{
		GenericSuccessResponse data = new GenericSuccessResponse();
		try
		{
			HttpResponseMessage httpResponse = await client.PostAsJsonAsync("mains-practice/submit-answer/" + courseId + "/", formModel);
			if (httpResponse.IsSuccessStatusCode)
			{
				GenericSuccessResponse genericSuccessResponse = await httpResponse.Content.ReadFromJsonAsync<GenericSuccessResponse>();
				if (genericSuccessResponse != null)
				{
					return Resource<GenericSuccessResponse>.Success(genericSuccessResponse);
				}
			}
			else
			{
				await httpResponse.LogoutUserIfInvalidToken(storage, dbFactory);
				ErrorResponse obj = await httpResponse.Content.ReadFromJsonAsync<ErrorResponse>() ?? new ErrorResponse();
				await obj.HandlePreconditionFailed();
				HttpResponseMessage arg = httpResponse;
				ErrorResponse errorResponse = obj;
				return Resource<GenericSuccessResponse>.Error(data, HttpExtenstions.GetLogoutMessage(arg, errorResponse?.Error_description?.FirstOrDefault() ?? "deleting file failed"));
			}
			return Resource<GenericSuccessResponse>.Error(data, "deleting file failed");
		}
		catch (Exception ex)
		{
			logger.LogInformation(ex, "delete file");
			return Resource<GenericSuccessResponse>.Error(data, ex.Message.ModifyServerError());
		}
	}
}
