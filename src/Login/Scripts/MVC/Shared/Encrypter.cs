using System;
using System.Security.Cryptography;
using System.Text;

namespace Login.Scripts.MVC.Shared
{
    // Encrypts the stored trial record: AES-256-CBC with a fresh IV each time, the key derived from the
    // program's passphrase; the result is base64 of IV + ciphertext.
    public static class Encrypter
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("help_users_desk trial record"));

        public static string Encrypt(string text)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            var iv = aes.IV;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
            var data = new byte[iv.Length + cipher.Length];
            iv.CopyTo(data, 0);
            cipher.CopyTo(data, iv.Length);
            return Convert.ToBase64String(data);
        }

        // Throws on text that was not made by Encrypt.
        public static string Decrypt(string encrypted)
        {
            var data = Convert.FromBase64String(encrypted);
            using var aes = Aes.Create();
            aes.Key = Key;
            var ivLength = aes.BlockSize / 8;
            if (data.Length <= ivLength)
                throw new CryptographicException("The record is too short");
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
        }
    }
}
