/*
 * Exchanges an AES key under RSA and then encrypts or decrypts byte arrays with it. One side calls
 * CreatePublicKey and sends the result; the other calls ImportPublicKey and then
 * CreateSymmetricKey, whose output the first side passes to ImportSymmetricKey to recover the same
 * AES key and IV with its private key. Encrypt and Decrypt throw ArgumentNullException until a
 * symmetric key has been created or imported on that instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace dalbeVia.Core
{
    public class AsymmetricEncryptor
    {
        /// <summary>
        /// True once an RSA key was created or imported; it says nothing about whether the AES
        /// transforms exist.
        /// </summary>
        public bool HasKey => _RSA != null;

        private ICryptoTransform _Encryptor;
        private ICryptoTransform _Decryptor;
        private RSA _RSA;
        private Aes _Aes;

        /// <summary>
        /// This instance's own AES key and IV are what CreateSymmetricKey sends; the importing side
        /// builds its transforms from the received values instead.
        /// </summary>
        public AsymmetricEncryptor()
        {
            _Aes = Aes.Create();
        }

        public byte[] CreatePublicKey()
        {
            _RSA = RSA.Create();
            return _RSA.ExportRSAPublicKey();
        }
        public void ImportPublicKey(byte[] InKey)
        {
            _RSA = RSA.Create();
            _RSA.ImportRSAPublicKey(InKey, out int keyLength);
        }
        public byte[] CreateSymmetricKey()
        {
            if (_RSA == null)
            {
                throw new ArgumentNullException(nameof(_RSA));
            }

            _Encryptor = _Aes.CreateEncryptor();
            _Decryptor = _Aes.CreateDecryptor();

            // Layout: encrypted-key length and IV length as 4-byte ints in BitConverter order,
            // then the RSA-OAEP-SHA256 encrypted key and the plain IV; with a 2048-bit RSA key
            // that is 4 + 4 + 256 + 16 = 280 bytes.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                byte[] encryptedAesKey = _RSA.Encrypt(_Aes.Key, RSAEncryptionPadding.OaepSHA256);
                byte[] aesKeyLengthBytes = BitConverter.GetBytes(encryptedAesKey.Length);
                byte[] aesIVLengthBytes = BitConverter.GetBytes(_Aes.IV.Length);

                memoryStream.Write(aesKeyLengthBytes, 0, aesKeyLengthBytes.Length);
                memoryStream.Write(aesIVLengthBytes, 0, aesIVLengthBytes.Length);

                memoryStream.Write(encryptedAesKey, 0, encryptedAesKey.Length);
                memoryStream.Write(_Aes.IV, 0, _Aes.IV.Length);
                return memoryStream.ToArray();
            }
        }
        public void ImportSymmetricKey(byte[] InData)
        {
            if (_RSA == null)
            {
                throw new ArgumentNullException(nameof(_RSA));
            }

            using (MemoryStream memoryStream = new MemoryStream(InData))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    // Lengths come from the packet itself; a truncated packet makes ReadInt32
                    // throw EndOfStreamException, while ReadBytes just returns shorter arrays.
                    int aesKeyLength = reader.ReadInt32();
                    int aesIVLength = reader.ReadInt32();

                    byte[] aesKey = reader.ReadBytes(aesKeyLength);
                    byte[] aesIV = reader.ReadBytes(aesIVLength);

                    byte[] aesKeyDecrypted = _RSA.Decrypt(aesKey, RSAEncryptionPadding.OaepSHA256);

                    _Encryptor = _Aes.CreateEncryptor(aesKeyDecrypted, aesIV);
                    _Decryptor = _Aes.CreateDecryptor(aesKeyDecrypted, aesIV);
                }
            }
        }

        public byte[] Encrypt(byte[] InData)
        {
            return Transform(_Encryptor, InData);
        }
        public byte[] Decrypt(byte[] InData)
        {
            return Transform(_Decryptor, InData);
        }
        private byte[] Transform(ICryptoTransform InTransform, byte[] InData)
        {
            if (InTransform == null)
            {
                throw new ArgumentNullException(nameof(InTransform));
            }
            if (InData == null)
            {
                throw new ArgumentNullException(nameof(InData));
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, InTransform, CryptoStreamMode.Write))
                {
                    using (MemoryStream inputStream = new MemoryStream(InData))
                    {
                        int read = 0;
                        // Copies input in AES block-size chunks (128 bits, so 16 bytes);
                        // FlushFinalBlock then writes the padded last block, so 20 input bytes
                        // encrypt to 32. Without it the final block would not reach memoryStream
                        // before ToArray.
                        int count = (_Aes.BlockSize / 8);
                        byte[] buffer = new byte[count];
                        while ((read = inputStream.Read(buffer, 0, count)) > 0)
                        {
                            cryptoStream.Write(buffer, 0, read);
                        }
                        cryptoStream.FlushFinalBlock();

                        return memoryStream.ToArray();
                    }
                }
            }
        }
    }
}
