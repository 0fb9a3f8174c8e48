/*
 * The encrypted settings-file format: the text is encrypted with AES-256 (CBC, PKCS7) under a key
 * derived from the given key string with PBKDF2 (SHA-256) and a random salt, and stored as Base64
 * of salt, IV and cipher text. StringFromSecureJSON reverses it with the same key string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jalsanix.Core.Business
{
    public static class SecureJSON
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string StringToSecureJSON(string text, string key)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = CreateAes(key, salt))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);

                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(salt, 0, salt.Length);
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    stream.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        public static string StringFromSecureJSON(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text.Trim());
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (Aes aes = CreateAes(key, salt))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltSize + iv.Length;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, offset, data.Length - offset);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(key ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }
}
