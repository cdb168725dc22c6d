using System.Text.Json;

namespace LantaVia.Extenstions;

public static class StringExtensions
{
    /// <summary>
    /// Lazily filters out null entries; the source itself must not be null.
    /// </summary>
    public static IEnumerable<string> TrimNulls(this IEnumerable<string> source) 
        => source.Where(s => s != null);

    /// <summary>
    /// A length remainder of 1 can never be valid base64, so it throws instead of padding; a
    /// remainder of 0 needs no padding.
    /// </summary>
    public static string UrlSafeBase64Decode(string encoded)
    {
        // Replace URL-safe characters with standard Base64 characters
        string base64 = encoded.Replace('-', '+').Replace('_', '/');

        // Pad with '=' to make length a multiple of 4
        switch (base64.Length % 4)
        {
            case 2: base64 += "=="; break;
            case 3: base64 += "="; break;
            case 1: throw new FormatException("Invalid base64 string length.");
        }

        // Decode Base64 to byte array
        byte[] data = Convert.FromBase64String(base64);

        // Convert bytes to string
        return System.Text.Encoding.UTF8.GetString(data);
    }
}
