/*
 * Decrypts Base64 AES-CBC ciphertext with PKCS7 padding into text, using a raw key and a Base64
 * IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace LantaVia.DownloadingSytem
{
    public class TextDecryptor
    {
        public TextDecryptor() { }
        public string DecryptText(byte[] key, string ivBase64, string encryptedTextBase64)
        {
            // Convert base64 strings to byte arrays
            byte[] iv = Convert.FromBase64String(ivBase64);
            byte[] encryptedText = Convert.FromBase64String(encryptedTextBase64);

            using (Aes aes = Aes.Create())
            {
                // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or an exception is
                // thrown.
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream(encryptedText))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cs))
                {
                    // The decrypted bytes are read as text, and a wrong key usually fails on the
                    // padding check.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
