// The WCF contract of the network (floating) licence server, as the client in BriteVel calls it.
namespace Valdetra.Common
{
    using System;
    using System.ServiceModel;

    [ServiceContract]
    [ServiceKnownType(typeof(RequireAction))]
    public interface IFloatingService
    {
        [OperationContract]
        object[] ActivateNode(string data);

        [OperationContract]
        string GetFeatures();

        [OperationContract]
        bool IsMaintenancePlanActive();

        [OperationContract]
        DateTime GetMaintenancePlanRenewalDate();

        [OperationContract]
        object[] ReleaseNode(string data);

        [OperationContract]
        object[] BorrowLicense(string data);

        [OperationContract]
        object[] ReturnLicense(string data);

        [OperationContract]
        void ValidateConnection(string data);

        [OperationContract]
        object[] ValidateLicense(string data);

        /// <summary>
        /// Returns the name of the server's licence.
        /// </summary>
        [OperationContract]
        string TestConnection();
    }
}
