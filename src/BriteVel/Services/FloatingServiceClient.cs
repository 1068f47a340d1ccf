/*
 * WCF client proxy for the floating service. Each method forwards its argument unchanged to the
 * channel built from the binding and endpoint given to the constructor, and returns the service's
 * reply as is. The node, borrow, return and license validation calls take a data string and return
 * an object array. No method adds checks, retries or error translation, so communication and fault
 * exceptions reach the caller. As with any ClientBase, the channel opens on first use, and the
 * caller must close or abort the client.
 */
namespace BriteVel.Services
{
    using Valdetra.Common;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    internal class FloatingServiceClient : ClientBase<IFloatingService>, IFloatingService
    {
        public FloatingServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        public object[] ActivateNode(string data)
        {
            return this.Channel.ActivateNode(data);
        }

        public string GetFeatures()
        {
            return this.Channel.GetFeatures();
        }

        public bool IsMaintenancePlanActive()
        {
            return this.Channel.IsMaintenancePlanActive();
        }

        public System.DateTime GetMaintenancePlanRenewalDate()
        {
            return this.Channel.GetMaintenancePlanRenewalDate();
        }

        public object[] ReleaseNode(string data)
        {
            return this.Channel.ReleaseNode(data);
        }

        public object[] BorrowLicense(string data)
        {
            return this.Channel.BorrowLicense(data);
        }

        public object[] ReturnLicense(string data)
        {
            return this.Channel.ReturnLicense(data);
        }

        public void ValidateConnection(string data)
        {
            this.Channel.ValidateConnection(data);
        }

        public object[] ValidateLicense(string data)
        {
            return this.Channel.ValidateLicense(data);
        }

        public string TestConnection()
        {
            return this.Channel.TestConnection();
        }
    }
}
