/*
 * Encrypts and decrypts a file in place with AES, using a key and IV derived by PBKDF2 from a
 * password and the salt string ck. The encrypted file starts with the raw UTF-8 salt bytes,
 * followed by the ciphertext. DecryptFile reads that header back before decrypting the rest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace LantaVia.Utils
{
    public static class FileEncryptor
    {
        public static void EncryptFile(String filePath, String password,String ck)
        {
            byte[] CK = Encoding.UTF8.GetBytes(ck);
            using (var aes = Aes.Create())
            {
                var keyBytes = new Rfc2898DeriveBytes(password, CK, 10000);
                // Key and IV come from the same derivation stream, so the order of these two
                // GetBytes calls must match in DecryptFile, or both values would differ.
                aes.Key = keyBytes.GetBytes(32); // AES256 key
                aes.IV = keyBytes.GetBytes(16);  // AES block size

                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (var outStream = new FileStream(filePath + ".enc", FileMode.Create, FileAccess.Write))
                {
                    outStream.Write(CK, 0, CK.Length);

                    using (var cryptoStream = new CryptoStream(outStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        fs.CopyTo(cryptoStream);
                    }
                }

                File.Delete(filePath);
                File.Move(filePath + ".enc", filePath);
            }
        }

        public static void DecryptFile(string filePath, string password, String ck)
        {
            byte[] ckBytes = Encoding.UTF8.GetBytes(ck);
            using (var inStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The header length comes from the UTF-8 length of ck, so ck must encode to as
                // many bytes as the salt written at encryption; the bytes read here replace ck's
                // bytes as the salt.
                inStream.Read(ckBytes, 0, ckBytes.Length);
                using (var aes = Aes.Create())
                {
                    var keyBytes = new Rfc2898DeriveBytes(password, ckBytes, 10000);
                    aes.Key = keyBytes.GetBytes(32);
                    aes.IV = keyBytes.GetBytes(16);

                    using (var cryptoStream = new CryptoStream(inStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var outStream = new FileStream(filePath + ".dec", FileMode.Create, FileAccess.Write))
                    {
                        cryptoStream.CopyTo(outStream);
                    }
                }

                File.Delete(filePath);
                File.Move(filePath + ".dec", filePath);
            }
        }
    }
}
