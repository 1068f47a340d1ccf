/*
 * Groups the cipher settings as constants: a pass key, a salt, a key size and a salt size.
 */
namespace BriteVel.Core
{
    public class CipherConstants
    {
        public const string PassKey = "PASSKEY_PLACEHOLDER";

        public const string Salt = "SALT_PLACEHOLDER";

        public const int Keysize = 256;

        public const int Saltsize = 128;
    }
}
