/*
 * P/Invoke bindings to a native library built around a key handle. GenerateKey creates the handle,
 * GetPublicKeyHex or GetPublicKey export its public key as hex text, GetVideoMetadata uses it, and
 * FreeKey releases it.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace LantaVia.DownloadingSystem;

public static class NativeOpenSsl
{
    [DllImport("OpenSslLib.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GenerateKey();

    [DllImport("OpenSslLib.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void FreeKey(IntPtr key);


    [DllImport("OpenSslLib.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetPublicKeyHex(IntPtr key, byte[] outHex, int bufferSize);

    [DllImport("OpenSslLib.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr GetVideoMetadata(IntPtr key, string spk, string iv, string text);

    /// <summary>
    /// Throws on a zero handle or on a status of 0. Otherwise it reads the ASCII text written into
    /// a 2048-byte buffer and trims the trailing zero bytes.
    /// </summary>
    public static string GetPublicKey(IntPtr key)
    {
        if (key == IntPtr.Zero)
            throw new Exception("Key generation failed.");

        byte[] hexBuffer = new byte[2048];
        int status = GetPublicKeyHex(key, hexBuffer, hexBuffer.Length);
        if (status == 0)
        {
            throw new Exception("Failed to extract public key");
        }
        string hexString = Encoding.ASCII.GetString(hexBuffer).TrimEnd('\0');
        return hexString;
    }
}
