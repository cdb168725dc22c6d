// Stand-in server side of the video-metadata key agreement; same scheme as
// stubs/OpenSslLib/OpenSslLib.c, which the app uses to decrypt:
//   - ECDH on P-256. The app's public key "p" and our "spk" are hex of the uncompressed
//     point (04 || X || Y, 65 bytes). The server key is ephemeral, one per reply.
//   - AES key = SHA-256(shared secret X coordinate); AES-256-CBC, PKCS#7 padding.
//   - "iv" is hex of 16 random bytes; "metadata" is base64 of the ciphertext.
using System.Security.Cryptography;
using System.Text;

namespace LantaVia.StubServer;

public static class VideoCrypto
{
    public static (string Metadata, string Iv, string Spk) Encrypt(string clientPublicKeyHex, string plaintextJson)
    {
        byte[] point = Convert.FromHexString(clientPublicKeyHex);
        if (point.Length != 65 || point[0] != 4)
            throw new ArgumentException("expected an uncompressed P-256 point as hex", nameof(clientPublicKeyHex));

        using var client = ECDiffieHellman.Create(new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q = new ECPoint { X = point[1..33], Y = point[33..] },
        });
        using var server = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        byte[] key = server.DeriveKeyFromHash(client.PublicKey, HashAlgorithmName.SHA256);

        byte[] iv = RandomNumberGenerator.GetBytes(16);
        using var aes = Aes.Create();
        aes.Key = key;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plaintextJson), iv, PaddingMode.PKCS7);

        ECPoint q = server.ExportParameters(false).Q;
        string spk = Convert.ToHexStringLower([4, .. q.X!, .. q.Y!]);
        return (Convert.ToBase64String(cipher), Convert.ToHexStringLower(iv), spk);
    }
}
