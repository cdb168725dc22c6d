using System.Security.Cryptography;

namespace LantaVia.Utils;
public static class HashHelper
{
    /// <summary>
    /// Computes the SHA256 hash of a file stream and returns it as a lowercase hex string.
    /// </summary>
    public static async Task<string> ComputeSha256HashAsync ( Stream stream , CancellationToken cancellationToken )
    {
        using SHA256 sha256 = SHA256.Create ( );
        // 81920 bytes is the default buffer size Stream.CopyTo uses.
        byte [ ] buffer = new byte [ 81920 ]; // 80KB buffer for large file reads
        // Rewinds seekable streams so the hash covers the whole content. For other streams, only
        // the bytes after the current position are hashed.
        if ( stream.CanSeek )
            stream.Position = 0;

        int bytesRead;
        while ( ( bytesRead = await stream.ReadAsync ( buffer, 0, buffer.Length, cancellationToken ) ) > 0 )
        {
            sha256.TransformBlock ( buffer, 0, bytesRead, null, 0 );
        }
        // Finalizes with an empty block. All data has already gone through TransformBlock.
        sha256.TransformFinalBlock ( [ ], 0, 0 );
        return BitConverter.ToString ( sha256.Hash! ).Replace ( "-", "" ).ToLowerInvariant ( );
    }

    /// <summary>
    /// Validates a file stream against an expected SHA256 hash (case-insensitive).
    /// </summary>
    public static async Task<bool> ValidateSha256Async ( Stream stream , string expectedHash , CancellationToken cancellationToken )
    {
        string computed = await ComputeSha256HashAsync ( stream, cancellationToken );
        // Case-insensitive, so uppercase expected hashes still match.
        return string.Equals ( computed, expectedHash, StringComparison.OrdinalIgnoreCase );
    }
}
