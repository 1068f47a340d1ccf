/*
 * Searches the local network for floating license servers through WCF UDP discovery and keeps
 * those the validator accepts. Search clears earlier results and runs a background task. That task
 * starts an asynchronous find for IFloatingService, then polls every half second until the
 * completion handler sets a flag or cancellation is requested. Each reported endpoint is verified,
 * stored by URL with its license name, and announced through Progress.
 */
using Valdetra.Common;
using BriteVel.Core.Validators;
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;

namespace BriteVel.Core
{
    internal class LicenseDiscovery
    {
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly Dictionary<Uri, string> networkLicenses = new Dictionary<Uri, string>();
        /// <summary>
        /// Set only by the find-completed handler and reset by Search; the polling loop reads it to
        /// learn that the one-minute find has ended.
        /// </summary>
        private bool isFindCompleted;
        private readonly FloatingLicenseValidator licenseValidator;

        public event EventHandler Progress;

        public Dictionary<Uri, string> NetworkLicenses
        {
            get { return networkLicenses; }
        }

        public LicenseDiscovery(FloatingLicenseValidator licenseValidator)
        {
            this.licenseValidator = licenseValidator;
        }

        public Task Search()
        {
            if( licenseValidator == null)
            {
                throw new Exception("LicenseDiscovery.Search() - validator is null - licenseValidator");
            }

            CancellationToken ct = tokenSource.Token;
            networkLicenses.Clear();
            isFindCompleted = false;

            // The token given to Task.Run only prevents the task from starting if cancellation was
            // already requested. Once the task is running, the polling loop sees the cancellation
            // and returns normally, so the task completes instead of ending as cancelled.
            return Task.Run(() =>
            {
                // Create a client with a UDP discovery endpoint
                using DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());

                // Create FindCriteria object that contains details about what the client wants to discover (in this case services which expose IFloatingService as one of
                // ContractTypes they support)
                var criteria = new FindCriteria(typeof(IFloatingService));

                criteria.Duration = new TimeSpan(0, 1, 0);

                // Register for client events
                discoveryClient.FindProgressChanged += DiscoveryClientFindProgressChanged;
                discoveryClient.FindCompleted += DiscoveryClientFindCompleted;

                // Call find asynchronously. Notice that there is no return value as result is captured via FindProgressChanged & FindCompleted events
                discoveryClient.FindAsync(criteria, criteria);

                while (!isFindCompleted)
                {
                    if (ct.IsCancellationRequested)
                    {
                        discoveryClient.FindCompleted -= DiscoveryClientFindCompleted;
                        discoveryClient.FindProgressChanged -= DiscoveryClientFindProgressChanged;
                        // The criteria object was also passed to FindAsync as its user state, so
                        // CancelAsync uses it to identify that same find.
                        discoveryClient.CancelAsync(criteria);

                        return;
                    }
                    else
                        Thread.Sleep(500);
                }

                return;

            }, tokenSource.Token);
        }

        private void DiscoveryClientFindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            try
            {
                EndpointDiscoveryMetadata endpointDiscoveryMetadata = e.EndpointDiscoveryMetadata;
                var host = endpointDiscoveryMetadata.Address.Uri.Host;
                var port = endpointDiscoveryMetadata.Address.Uri.Port;

                string licenseName;
                Uri discoveredUrl;
                if (licenseValidator.VerifyConnection(host, port, out licenseName, out discoveredUrl))
                {
                    // A URL already reported in this search makes Add throw, so that server is
                    // skipped and Progress is not raised again; exceptions from VerifyConnection
                    // are ignored the same way.
                    networkLicenses.Add(discoveredUrl, licenseName);
                    Progress?.Invoke(this, EventArgs.Empty);
                }

            } catch( Exception )
            {

            }
        }

        private void DiscoveryClientFindCompleted(object sender, FindCompletedEventArgs e)
        {
            isFindCompleted = true;
        }

        public void Cancel()
        {
            // Replacing the disposed source gives the next Search a token that is not cancelled.
            tokenSource.Cancel();
            tokenSource.Dispose();

            tokenSource = new CancellationTokenSource();
        }
    }
}
