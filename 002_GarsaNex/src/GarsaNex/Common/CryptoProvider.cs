using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarsaNex.Common
{
    /// <summary>
    /// Keeps the passwords the program holds in memory encrypted, with a key made for this
    /// process; Decrypt gives back what Encrypt was given.
    /// </summary>
    class CryptoProvider
    {
        private static readonly CryptoProvider _instance = new CryptoProvider();
        private readonly byte[] _key;

        private CryptoProvider()
        {
            using (Aes aes = Aes.Create())
            {
                _key = aes.Key;
            }
        }

        public static CryptoProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The result is the random IV followed by the cipher text, in base64.
        /// </summary>
        public string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(_key, aes.IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                using (ICryptoTransform decryptor = aes.CreateDecryptor(_key, iv))
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
