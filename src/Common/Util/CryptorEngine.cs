using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TestSyncLibrary.Common.Util
{
    /// <summary>
    /// Symmetric encryption of stored passwords and connection strings with AES (CBC, PKCS7).
    /// The key is the app setting <see cref="KeySetting"/>; when it is absent or empty, Encrypt
    /// and Decrypt throw a <see cref="ConfigurationErrorsException"/> (there is no built-in key).
    /// With useHashing the setting is hashed with SHA-256 into a 256-bit key, so any text will do;
    /// without it the setting's UTF-8 bytes are the key and must be 16, 24 or 32 bytes long.
    /// The result is Base64 of a random 16-byte IV followed by the cipher text, so encrypting the
    /// same text twice gives different results that both decrypt to it.
    /// </summary>
    public static class CryptorEngine
    {
        /// <summary>
        /// Name of the app setting that holds the key.
        /// </summary>
        public const string KeySetting = "EncryptionKey";

        /// <summary>
        /// Encrypts the text and returns it as Base64.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            using (Aes aes = CreateAes(useHashing))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(toEncrypt);
                    cryptoStream.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Decrypts Base64 text made by <see cref="Encrypt"/> with the same key and useHashing.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] data = Convert.FromBase64String(cipherString);
            using (Aes aes = CreateAes(useHashing))
            {
                int ivLength = aes.BlockSize / 8;
                if (data.Length < ivLength)
                {
                    throw new CryptographicException("The encrypted text is too short.");
                }
                aes.IV = data.AsSpan(0, ivLength).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(bool useHashing)
        {
            string key = ConfigurationManager.AppSettings[KeySetting];
            if (string.IsNullOrEmpty(key))
            {
                throw new ConfigurationErrorsException("The app setting '" + KeySetting + "' is missing; it holds the key that encrypts stored passwords and connection strings.");
            }
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = useHashing ? SHA256.HashData(keyBytes) : keyBytes;
            return aes;
        }
    }
}
