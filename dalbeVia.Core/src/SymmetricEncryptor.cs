/*
 * Encrypt writes a fresh random 16-byte salt, then the encrypted UTF-8 text, and returns both as
 * Base64. Decrypt splits the salt back off and derives the same key and IV from it. Both share
 * CreateAlgorithm, so key and IV sizes follow whatever algorithm T reports.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace dalbeVia.Core
{
    /// <summary>
    /// Encrypts text with a password through a symmetric algorithm. The key and IV come from the
    /// password and a random salt (PBKDF2); the result is Base64 of salt + cipher text.
    /// </summary>
    public static class SymmetricEncryptor
    {
        private const int SALT_SIZE = 16;
        private const int ITERATIONS = 1000;

        public static string Encrypt<T>(string InText, string InPassword) where T : SymmetricAlgorithm
        {
            // A new salt on each call means the same text and password give different output each
            // time.
            byte[] Salt = RandomNumberGenerator.GetBytes(SALT_SIZE);
            using (SymmetricAlgorithm Algorithm = CreateAlgorithm<T>(InPassword, Salt))
            using (MemoryStream Output = new MemoryStream())
            {
                Output.Write(Salt, 0, Salt.Length);
                // Passing true leaves Output usable after the CryptoStream is disposed. Disposing
                // flushes the final padded block, so ToArray must come after this block.
                using (CryptoStream Crypto = new CryptoStream(Output, Algorithm.CreateEncryptor(), CryptoStreamMode.Write, true))
                {
                    byte[] Data = Encoding.UTF8.GetBytes(InText);
                    Crypto.Write(Data, 0, Data.Length);
                }
                return Convert.ToBase64String(Output.ToArray());
            }
        }

        public static string Decrypt<T>(string InText, string InPassword) where T : SymmetricAlgorithm
        {
            byte[] Data = Convert.FromBase64String(InText);
            byte[] Salt = new byte[SALT_SIZE];
            // Input shorter than 16 bytes makes this copy throw.
            Array.Copy(Data, Salt, SALT_SIZE);
            using (SymmetricAlgorithm Algorithm = CreateAlgorithm<T>(InPassword, Salt))
            using (MemoryStream Input = new MemoryStream(Data, SALT_SIZE, Data.Length - SALT_SIZE))
            using (CryptoStream Crypto = new CryptoStream(Input, Algorithm.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader Reader = new StreamReader(Crypto, Encoding.UTF8))
            {
                return Reader.ReadToEnd();
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm<T>(string InPassword, byte[] InSalt) where T : SymmetricAlgorithm
        {
            SymmetricAlgorithm Algorithm = (SymmetricAlgorithm)Activator.CreateInstance(typeof(T));
            using (Rfc2898DeriveBytes Derive = new Rfc2898DeriveBytes(InPassword, InSalt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                // Key and IV come from one PBKDF2 stream, so the IV bytes follow the key bytes;
                // AES with a 256-bit key and 128-bit block takes 32 bytes, then 16.
                Algorithm.Key = Derive.GetBytes(Algorithm.KeySize / 8);
                Algorithm.IV = Derive.GetBytes(Algorithm.BlockSize / 8);
            }
            return Algorithm;
        }
    }
}
