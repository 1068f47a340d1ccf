// Stand-in for the licensing engine, written from its callers; it refuses every key and every web-service call.
namespace QlmLicenseLib
{
    /// <summary>
    /// Status bits of the last local validation. The values are the ones both readers of the raw
    /// bits (BaseValdetraLicenseValidator) and of the names (LicenseValidator) agree on.
    /// </summary>
    public enum EStatus
    {
        VALID_LICENSE_KEY = 2,
        EVALUATING_PROD_KEY = 4,
        UNKNOWN_LICENSE_KEY = 8,
        UNKNOWN_ACTIVATION_KEY = 16,
        WRONG_PRODUCT_VERSION = 32,
        EVALUATION_EXPIRED = 64,
        INVALID_LICENSE_FILE = 128,
        VALIDATION_ERROR = 256,
        UNKNOWN_COMPUTER_KEY = 1024
    }

    /// <summary>
    /// Activation is not 0, so the type of "no licence" (the default) is not Activation.
    /// </summary>
    public enum ELicenseType
    {
        Activation = 1
    }

    public enum EServerErrorCode
    {
        eNone = 0,
        NO_ERROR = 0,
        UNKNOWN_COMPUTER_KEY = 1
    }

    public enum ELicenseBinding
    {
        BIND_TO_NOTHING
    }

    public enum EStoreKeysTo
    {
        eStoreKeys_ToRegistry,
        STORE_KEYS_IN_FILE,
        STORE_KEYS_IN_REG_CURRENT_USER,
        STORE_KEYS_IN_REG_LOCAL_MACHINE_ALLUSERS
    }

    public enum EStoreKeysOptions
    {
        STORE_KEYS_HIDDEN
    }

    public enum ELicenseEngineLibrary
    {
        QLM60_LICENSE_ENGINE
    }

    public enum EOfflinePeriodExceededAction
    {
        MAINTAIN_LICENSE
    }

    public enum ELicenseModel
    {
        permanent,
        trial
    }

    public enum ReturnStatus
    {
        Success,
        STATUS_FAIL
    }
}
