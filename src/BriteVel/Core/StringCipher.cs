/*
 * Encrypts and decrypts strings with one of three schemes picked by the static EncryptionMethod
 * field. The schemes are Rijndael with a random salt and IV carried in the output, SuiteB with the
 * fixed CipherConstants.Salt, and a byte-wise XOR with the passphrase. Encrypt and Decrypt
 * dispatch on that shared field, and the array helpers join or split on a comma around them.
 * GetIniEncryptionSetting reads the mode from a product-specific ini file once, and writes it into
 * EncryptionMethod only when auto-configure is requested. Text must be decrypted under the same
 * mode it was encrypted with.
 */
namespace BriteVel.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using Data;
    using SecurityDriven.Inferno;
    using SecurityDriven.Inferno.Utils;

    public static class StringCipher
    {
        /// <summary>
        /// Starts as eUninitialized, which has the same value as eRijndael, so until it is changed
        /// Encrypt and Decrypt take the Rijndael path.
        /// </summary>
        public static eEncryptionMethod EncryptionMethod = eEncryptionMethod.eUninitialized;

        /// <summary>
        /// Used by both EncryptArray and DecryptArray. An element that contains a comma comes back
        /// split, for example {"a,b","c"} returns as {"a","b","c"}.
        /// </summary>
        public static readonly string ArraySeperator = ",";

        /// <summary>
        /// Set by the first GetIniEncryptionSetting call; every later call returns EncryptionMethod
        /// without reading the ini file again.
        /// </summary>
        public static bool bEncryptionInitialized = false;
        public enum eEncryptionMethod
        {
            eUninitialized = 0,
            /// <summary>
            /// Shares the value 0 with eUninitialized, so the two names compare equal, and 0 read
            /// from the ini file selects Rijndael.
            /// </summary>
            eRijndael = 0,
            eAes = 1,
            eSubtitution = 2
        }

        // This constant determines the number of iterations for the password bytes generation function.
        private const int DerivationIterations = 1000;

        /// <summary>
        ///    Encrypts a string.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <param name="passPhrase">The encryption phrase</param>
        public static string Encrypt(string plainText, string passPhrase)
        {
            if (EncryptionMethod == eEncryptionMethod.eRijndael)
            {
                return Encrypt_Rijndael(plainText, passPhrase);
            }
            else if (EncryptionMethod == eEncryptionMethod.eAes)
            {
                return Encrypt_Aes(plainText, passPhrase, CipherConstants.Salt);
            }
            else if (EncryptionMethod == eEncryptionMethod.eSubtitution)
            {
                return Encrypt_Substitution(plainText, passPhrase);
            }
            // Reached only for a value outside the named cases, such as a cast integer; the caller
            // then gets an empty string instead of an exception.
            return string.Empty;
        }

        public static string EncryptArray(string[] plainTextArray, string passPhrase)
        {
            // An empty array joins to an empty string, which the Aes path rejects with
            // ArgumentNullException.
            return Encrypt(String.Join(ArraySeperator, plainTextArray), passPhrase);
        }

        public static string[] DecryptArray(string encryptedText, string passPhrase)
        {
            // Returns an empty array without dispatching when either input is null or empty; the
            // single-string Decrypt has no such guard.
            if (string.IsNullOrEmpty(encryptedText) || string.IsNullOrEmpty(passPhrase))
            {
                return new string[0];
            }

            return Decrypt(encryptedText, passPhrase).Split(new string[] { ArraySeperator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="cipherText">The encrypted text.</param>
        /// <param name="passPhrase">The encryption phrase</param>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            if (EncryptionMethod == eEncryptionMethod.eRijndael)
            {
                return Decrypt_Rijndael(cipherText, passPhrase);
            }
            else if (EncryptionMethod == eEncryptionMethod.eAes)
            {
                return Decrypt_Aes(cipherText, passPhrase, CipherConstants.Salt);
            }
            else if (EncryptionMethod == eEncryptionMethod.eSubtitution)
            {
                return Decrypt_Substitution(cipherText, passPhrase);
            }
            return string.Empty;
        }


        /// <summary>
        /// Generate 256 bits of random entropy.
        /// </summary>
        /// <returns>random bytes</returns>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            // Thirty-two bytes fill both the PBKDF2 salt and, with BlockSize 256, the 256-bit IV.
            var randomBytes = new byte[32];
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        /// <summary>
        /// Encrypt underlying data
        /// </summary>
        /// <param name="plainText">string to encrypt</param>
        /// <param name="passPhrase">encryption phrase</param>
        /// <returns>encrypted string</returns>
        private static string Encrypt_Rijndael(string plainText, string passPhrase)
        {
            // So that the same Salt and IV values can be used when decrypting.
            byte[] saltStringBytes = Generate256BitsOfRandomEntropy();
            byte[] ivStringBytes = Generate256BitsOfRandomEntropy();

            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Because the salt is fresh on every call, the same text and passphrase encrypt to a
            // different output each time.
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                // The key length follows CipherConstants.Keysize in bits; for example, a Keysize
                // of 256 gives 32 key bytes.
                byte[] keyBytes = password.GetBytes(CipherConstants.Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    // A 256-bit block is a Rijndael option that AES does not allow, which is why
                    // RijndaelManaged is used and why the IV is 32 bytes.
                    symmetricKey.BlockSize = 256;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the PKCS7-padded last block into
                                // memoryStream before its bytes are read on the next line.
                                cryptoStream.FlushFinalBlock();
                                // The output is the salt, then the IV, then the ciphertext,
                                // Base64-encoded together; Decrypt_Rijndael splits the bytes back
                                // apart at those offsets.
                                byte[] cipherTextBytes = saltStringBytes.Concat(ivStringBytes).ToArray().Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a string using the Rijndael symmetric key method
        /// </summary>
        /// <param name="cipherText">string to decrypt</param>
        /// <param name="passPhrase">encryption phrase</param>
        /// <returns>Decrypted text</returns>
        private static string Decrypt_Rijndael(string cipherText, String passPhrase)
        {
            // The salt and IV travel inside the message, so only the passphrase has to be supplied
            // to decrypt.
            byte[] cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            // Get the salt bytes by extracting the first 32 bytes from the supplied cipherText bytes.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(CipherConstants.Keysize / 8).ToArray();
            // Get the IV bytes by extracting the next 32 bytes from the supplied cipherText bytes.
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(CipherConstants.Keysize / 8).Take(CipherConstants.Keysize / 8).ToArray();
            // Get the actual cipher text bytes by removing the first 64 bytes from the cipherText string.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((CipherConstants.Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((CipherConstants.Keysize / 8) * 2)).ToArray();

            // The split offsets use Keysize / 8, so they line up with the 32-byte salt and IV
            // written by Encrypt_Rijndael only when Keysize is 256.
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                byte[] keyBytes = password.GetBytes(CipherConstants.Keysize / 8);
                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = 256;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // With PKCS7 the plaintext is shorter than the ciphertext, so a
                                // buffer of the ciphertext length fits it; decryptedByteCount
                                // trims the unused tail.
                                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

        private static string Encrypt_Aes(string plainText, string passPhrase, string salt)
        {
            // Declare the strings.
            String encryptedString = string.Empty;

            // Null or empty input throws before any work; even the empty case is reported as
            // ArgumentNullException.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (passPhrase == null || passPhrase.Length <= 0)
                throw new ArgumentNullException("passPhrase");

            ArraySegment<byte> saltArraySegment = ConvertStringToArraySegment(salt);
            ArraySegment<byte> plainTextArraySegment = ConvertStringToArraySegment(plainText);
            // Only ASCII letters and digits of the passphrase form the key, so "ab-12!" and "ab12"
            // yield the same key.
            byte[] uniqueBytes = SafeUTF8.GetBytes(Regex.Replace(passPhrase, @"[^a-zA-Z0-9]", ""));
            byte[] encryptedBytes = null;
            try
            {
                // The fixed CipherConstants.Salt goes in as the salt segment, so decryption has to
                // pass the same salt.
                encryptedBytes = SuiteB.Encrypt(uniqueBytes, plainTextArraySegment, saltArraySegment);
            }
            catch (Exception ex)
            {
                // Any library failure is rethrown as a plain Exception, with the original kept as
                // InnerException.
                throw new Exception("inferno encryption exception", ex);
            }
            if (encryptedBytes != null)
            {
                encryptedString = Convert.ToBase64String(encryptedBytes);
            }
            else
            {
                throw new ArgumentNullException("inferno encryption failure");
            }
            return encryptedString;
        }

        private static string Decrypt_Aes(string cipherText, string passPhrase, string salt)
        {
            // Declare the string used to hold
            // the decrypted text.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (passPhrase == null || passPhrase.Length <= 0)
                throw new ArgumentNullException("passPhrase");

            String textData = string.Empty;

            ArraySegment<Byte> saltArraySegment = ConvertStringToArraySegment(salt);
            // The ciphertext is Base64-decoded rather than UTF-8 encoded, mirroring the Base64
            // text that Encrypt_Aes returns.
            ArraySegment<Byte> cipherTextArraySegment = new ArraySegment<byte>(Convert.FromBase64String(cipherText));
            byte[] uniqueBytes = SafeUTF8.GetBytes(Regex.Replace(passPhrase, @"[^a-zA-Z0-9]", ""));
            byte[] decryptedBytes = null;
            try
            {
                // SuiteB.Decrypt returns null when authentication fails, such as for a wrong
                // passphrase or text written under another mode; that case reaches the else
                // branch.
                decryptedBytes = SuiteB.Decrypt(uniqueBytes, cipherTextArraySegment, saltArraySegment);
            }
            catch (Exception ex)
            {
                throw new Exception("inferno decryption exception", ex);
            }
            if (decryptedBytes != null)
            {
                textData = System.Text.Encoding.UTF8.GetString(decryptedBytes);
            }
            else
            {
                throw new Exception("inferno decryption failure - check encryption mode settings");
            }
            return textData;
        }

        private static string Encrypt_Substitution(string plainText, string passPhrase)
        {
            String cypherText = Substitute(plainText, passPhrase);
            // Besides returning the text, this path overwrites a license file under the common
            // application data folder, so each call replaces that file's contents.
            var writer = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Valdetra\License\" + LicenseSettings.LicenseFileName + "." + LicenseSettings.LicenseExtension), false, Encoding.UTF8); // Write Unicode instead of ASCII
            writer.WriteLine(cypherText);
            writer.Flush();
            writer.Close();
            return cypherText;
        }

        private static string Decrypt_Substitution(string encryptedText, string passPhrase)
        {
            // Applies the same passphrase XOR that Encrypt_Substitution used.
            return Substitute(encryptedText, passPhrase);
        }

        /// <summary>
        /// perform simple XOR of passphrase and not key
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string Substitute(string text, string passPhrase)
        {
            Int32 idx = 0;
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            for (idx = 0; idx < bytes.Length; idx++)
            {
                Byte key = GetSubstitutionKey(idx, passPhrase);
                // Each UTF-8 byte is XORed with the passphrase byte at idx modulo its length. With
                // passphrase "ab", bytes 0, 2 and 4 use 'a' (0x61) and bytes 1, 3 and 5 use 'b'
                // (0x62).
                bytes[idx] ^= key;
            }
            return Encoding.UTF8.GetString(bytes);
        }

        private static byte GetSubstitutionKey(Int32 position, string passPhrase)
        {
            string sPattern = "[^a-zA-Z0-9]";
            // Stripping is repeated for every byte. A passphrase with no letters or digits leaves
            // length 0, and the modulo below throws DivideByZeroException.
            string strippedPassPhrase = Regex.Replace(passPhrase, sPattern, "");
            Int32 idx = position % strippedPassPhrase.Length;
            // Indexing the UTF-8 bytes with a character-based index works because the stripped
            // text is ASCII, one byte per character.
            return Encoding.UTF8.GetBytes(strippedPassPhrase)[idx];
        }

        private static ArraySegment<Byte> ConvertStringToArraySegment(string text)
        {
            return new ArraySegment<byte>(SafeUTF8.GetBytes(text));
        }

        public static eEncryptionMethod GetIniEncryptionSetting(string sProductName, int nProductVersion, bool bAutoConfigure)
        {
            // Once initialized, the ini file is not read again, whatever arguments are passed.
            if (bEncryptionInitialized)
            {
                return EncryptionMethod;
            }

            var encryptMethod = eEncryptionMethod.eUninitialized;
            var iniFile = string.Empty;
            var iniSection = string.Empty;
            string sDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valdetra");
            // Only two product names are accepted; any other throws before any file is touched.
            if (sProductName.Equals("RoadEng"))
            {
                // The version number is appended to the product folder name with no separator, so
                // version 12 gives a folder named <product>12.
                iniFile = string.Format(@"{0}\{1}{2}\Valdetra.ini", sDirPath, sProductName, nProductVersion);
                iniSection = "RoadEng";
            }
            else if (sProductName.Equals("NetworkLicenseManager"))
            {
                iniFile = sDirPath + @"\ValdetraNetworkService\LicenseMgr.ini";
                iniSection = "LicenseManager";
            }
            else
            {
                throw new Exception("invalid productname for lookup of ini setting");
            }

            // A missing file, or a value that does not parse as an integer, leaves encryptMethod
            // at eUninitialized, the Rijndael value.
            if (System.IO.File.Exists(iniFile))
            {
                Valdetra.Common.Helpers.IniFile iniReader = new Valdetra.Common.Helpers.IniFile(iniFile);
                var sSetting = iniReader.Read("EncryptionMode", iniSection);
                var val = -1;
                if (int.TryParse(sSetting, out val))
                {
                    switch (val)
                    {
                        // Only 0 and 1 are accepted, so substitution (2) cannot be chosen from the
                        // ini file; 2 or any other number throws.
                        case 0:
                            encryptMethod = eEncryptionMethod.eUninitialized;
                            break;
                        case 1:
                            encryptMethod = eEncryptionMethod.eAes;
                            break;
                        default:
                            throw new Exception("invalid encryption method from ini file");
                    }
                }
            }

            // Without bAutoConfigure the result is only returned, yet bEncryptionInitialized is
            // still set below, so later calls return the unchanged EncryptionMethod instead of
            // this value.
            if (bAutoConfigure)
            {
                EncryptionMethod = encryptMethod;
            }
            bEncryptionInitialized = true;
            return encryptMethod;
        }
    }
}
