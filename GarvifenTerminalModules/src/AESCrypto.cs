/*
 * Derives the local database's key from the terminal certificate's serial number, so the key is
 * never stored: the same certificate always opens the same file.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AESCrypto
{
    public static class AES
    {
        /// <summary>
        /// Серийный номер, зашифрованный AES ключом из его SHA-256, в шестнадцатеричном виде
        /// </summary>
        public static string GetEncryptDatabaseKey(string certSerial)
        {
            var data = Encoding.UTF8.GetBytes(certSerial);
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(data);
                aes.IV = new byte[16];
                using (var encryptor = aes.CreateEncryptor())
                    return BitConverter.ToString(encryptor.TransformFinalBlock(data, 0, data.Length)).Replace("-", "");
            }
        }
    }
}
