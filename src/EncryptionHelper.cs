using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Reads save JSON kept as Base64 of a 16-byte IV followed by the AES-CBC ciphertext.
/// </summary>
public static class EncryptionHelper
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("jelly bow cookie save"));

    /// <summary>
    /// Returns "" for text that is not Base64 or does not decrypt, so the caller falls back to
    /// defaults.
    /// </summary>
    public static string Decrypt(string text)
    {
        try
        {
            byte[] data = Convert.FromBase64String(text);

            using Aes aes = Aes.Create();
            aes.Key = Key;
            aes.IV = data.AsSpan(0, 16).ToArray();

            byte[] plain = aes.DecryptCbc(data.AsSpan(16), aes.IV, PaddingMode.PKCS7);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception)
        {
            return "";
        }
    }
}
