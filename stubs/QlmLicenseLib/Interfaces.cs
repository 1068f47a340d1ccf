// Stand-in for the licensing engine, written from its callers; it refuses every key and every web-service call.
using System;

namespace QlmLicenseLib
{
    public interface ILicenseInfo
    {
        string ActivationKey { get; }
        string ComputerKey { get; }
        string ErrorMessage { get; }
        string InfoMessage { get; }
        ELicenseModel LicenseModel { get; }
        DateTime NewExpiryDate { get; }
        string NewFeatures { get; }
        int NewFloatingSeats { get; }
        EServerErrorCode ServerErrorCode { get; }
        ReturnStatus Status { get; }
    }

    public interface IQlmCustomerInfo
    {
        string Company { get; }
        string FullName { get; }
    }

    public interface IQlmProductProperties
    {
    }
}
