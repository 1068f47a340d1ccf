/*
 * Gives the activation methods for each environment: clients get all five in the order listed,
 * while servers get only cloud activation.
 */
using System.Collections.Generic;
using BriteVel.Core.Abstract;

namespace BriteVel.Core.Methods
{
    class ClientActivationMethods : ILicenseActivationMethods
    {
        /// <summary>
        /// The getter builds new instances on every read, so each access returns fresh methods with
        /// View still unset.
        /// </summary>
        public List<ActivationMethod> Methods => new List<ActivationMethod>
        {
            new NetworkActivationMethod(),
            new CloudActivationMethod(),
            new TrialActivationMethod(),
            new OfflineActivationMethod(),  // this method should only apply to persistant end-users...not server environments
            new DongleActivationMethod()
        };
    }

    class ServerActivationMethods : ILicenseActivationMethods
    {
        public List<ActivationMethod> Methods => new List<ActivationMethod>
        {
            new CloudActivationMethod()
        };
    }
}
