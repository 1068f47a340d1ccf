namespace BriteVel.Tests
{
    using System;
    using BriteVel.Core;
    using Xunit;

    [Collection("LicenceFolder")]
    public class StringCipherTests : LicenceFolderTest
    {
        private const string Text = "{\"Id\":3,\"CustomerInfo\":\"Forêt Ltd\"}";
        private const string Pass = "Pass-Phrase.1";

        [Theory]
        [InlineData(StringCipher.eEncryptionMethod.eRijndael)]
        [InlineData(StringCipher.eEncryptionMethod.eAes)]
        public void TextComesBackWithThePassphrase(StringCipher.eEncryptionMethod method)
        {
            StringCipher.EncryptionMethod = method;

            string cipher = StringCipher.Encrypt(Text, Pass);

            Assert.DoesNotContain("CustomerInfo", cipher);
            Assert.Equal(Text, StringCipher.Decrypt(cipher, Pass));
        }

        [Theory]
        [InlineData(StringCipher.eEncryptionMethod.eRijndael)]
        [InlineData(StringCipher.eEncryptionMethod.eAes)]
        public void WrongPassphraseDoesNotGiveTheText(StringCipher.eEncryptionMethod method)
        {
            StringCipher.EncryptionMethod = method;
            string cipher = StringCipher.Encrypt(Text, Pass);

            string result = null;
            try
            {
                result = StringCipher.Decrypt(cipher, "Other-Phrase.2");
            }
            catch (Exception)
            {
            }

            Assert.NotEqual(Text, result);
        }

        [Fact]
        public void IniEncryptionModeSelectsTheMethod()
        {
            Assert.Equal(StringCipher.eEncryptionMethod.eAes, ReadIni("1"));
            Assert.Equal(StringCipher.eEncryptionMethod.eAes, StringCipher.EncryptionMethod);

            Assert.Equal(StringCipher.eEncryptionMethod.eRijndael, ReadIni("0"));
            Assert.Equal(StringCipher.eEncryptionMethod.eRijndael, StringCipher.EncryptionMethod);

            Assert.Throws<Exception>(() => ReadIni("2"));
        }

        [Fact]
        public void UnknownProductHasNoIniSetting()
        {
            StringCipher.bEncryptionInitialized = false;

            Assert.Throws<Exception>(() => StringCipher.GetIniEncryptionSetting("OtherProduct", TestVersion, true));
        }

        private StringCipher.eEncryptionMethod ReadIni(string mode)
        {
            WriteFile(IniPath, "[RoadEng]\nEncryptionMode=" + mode + "\n");
            StringCipher.bEncryptionInitialized = false;
            return StringCipher.GetIniEncryptionSetting("RoadEng", TestVersion, true);
        }
    }
}
