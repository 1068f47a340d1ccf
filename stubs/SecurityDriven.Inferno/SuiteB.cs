// Replacement for the crypto library, written from its callers; it does real authenticated encryption.
using System;
using System.Security.Cryptography;

namespace SecurityDriven.Inferno
{
    /// <summary>
    /// AES-256-CBC then HMAC-SHA256 (encrypt-then-MAC). The encryption key and the MAC key are
    /// derived from the key and the salt with HMAC-SHA256, so any key length works. Output:
    /// IV (16 bytes) | ciphertext | tag (32 bytes), the tag covering IV and ciphertext.
    /// </summary>
    public static class SuiteB
    {
        private const int IvLength = 16;
        private const int TagLength = 32;

        public static byte[] Encrypt(byte[] masterKey, ArraySegment<byte> plaintext, ArraySegment<byte> salt)
        {
            byte[] encryptionKey = DeriveKey(masterKey, salt, 1);
            byte[] macKey = DeriveKey(masterKey, salt, 2);
            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.GenerateIV();
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plaintext.Array, plaintext.Offset, plaintext.Count);
                }

                byte[] result = new byte[IvLength + cipher.Length + TagLength];
                Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                using (var hmac = new HMACSHA256(macKey))
                {
                    byte[] tag = hmac.ComputeHash(result, 0, IvLength + cipher.Length);
                    Buffer.BlockCopy(tag, 0, result, IvLength + cipher.Length, TagLength);
                }
                return result;
            }
        }

        /// <summary>
        /// Null when the data is too short, was altered, or the key or salt differ.
        /// </summary>
        public static byte[] Decrypt(byte[] masterKey, ArraySegment<byte> ciphertext, ArraySegment<byte> salt)
        {
            int cipherLength = ciphertext.Count - IvLength - TagLength;
            if (cipherLength < IvLength || cipherLength % IvLength != 0)
                return null;

            byte[] encryptionKey = DeriveKey(masterKey, salt, 1);
            byte[] macKey = DeriveKey(masterKey, salt, 2);
            using (var hmac = new HMACSHA256(macKey))
            {
                byte[] tag = hmac.ComputeHash(ciphertext.Array, ciphertext.Offset, IvLength + cipherLength);
                int difference = 0;
                for (int i = 0; i < TagLength; i++)
                    difference |= tag[i] ^ ciphertext.Array[ciphertext.Offset + IvLength + cipherLength + i];
                if (difference != 0)
                    return null;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                byte[] iv = new byte[IvLength];
                Buffer.BlockCopy(ciphertext.Array, ciphertext.Offset, iv, 0, IvLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(ciphertext.Array, ciphertext.Offset + IvLength, cipherLength);
                }
            }
        }

        /// <summary>
        /// HMAC-SHA256 keyed with the master key over salt | label: 32 bytes.
        /// </summary>
        private static byte[] DeriveKey(byte[] masterKey, ArraySegment<byte> salt, byte label)
        {
            byte[] input = new byte[salt.Count + 1];
            Buffer.BlockCopy(salt.Array, salt.Offset, input, 0, salt.Count);
            input[salt.Count] = label;
            using (var hmac = new HMACSHA256(masterKey))
            {
                return hmac.ComputeHash(input);
            }
        }
    }
}
