/*
 * Pairs a value of type T with a Status and an optional message; each static factory sets the
 * status.
 */
namespace LantaVia.ApiService.NetworkModels;

public record Resource<T>(Status Status, T Data, string? Message)
{
    public static Resource<T> Success(T data)
    {
        return new(Status.Success, data, null);
    }

    public static Resource<T> Error(T data, string message)
    {
        return new(Status.Error, data, message);
    }

    public static Resource<T> Loading(T data)
    {
        return new(Status.Loading, data, null);
    }

    public static Resource<T> None()
    {
        // Data is default here, which is null for reference types.
        return new(Status.None, default!, null);
    }
}
