/*
 * Finds floating license servers on the local network through UDP discovery and collects their
 * routing licenses. StartDiscovery resets state and runs RunDiscovery on a worker task.
 * OnFindProgressChanged checks each discovered endpoint with the validator, stores it in
 * NetworkLicenses and raises LicenseFound. The search ends when the one-second find completes or
 * StopDiscovery cancels the token.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using Valdetra.Common;
using BriteVel.Core.Validators;

internal class LicenseDiscovery
{
    private bool searchCompleted;

    private readonly FloatingLicenseValidator licenseValidator;

    public event EventHandler LicenseFound;

    public Dictionary<Uri, string> NetworkLicenses
    {
        get
        {
            return networkLicenses;
        }
    }

    private readonly Dictionary<Uri, string> networkLicenses = new Dictionary<Uri, string>();

    private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    public LicenseDiscovery(FloatingLicenseValidator licenseValidator)
    {
        this.licenseValidator = licenseValidator;
    }

    public Task StartDiscovery()
    {
        if (licenseValidator == null)
        {
            throw new Exception("Cannot run discovery server without a license validator instance");
        }

        // The token is captured before StopDiscovery can swap the source, so a running loop still
        // sees the cancellation of its own source.
        CancellationToken cancellationToken = cancellationTokenSource.Token;
        networkLicenses.Clear();
        searchCompleted = false;
        return Task.Run(() => RunDiscovery(cancellationToken), cancellationTokenSource.Token);
    }

    private void RunDiscovery(CancellationToken cancellationToken)
    {
        using DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
        FindCriteria findCriteria = new FindCriteria(typeof(IFloatingService));
        findCriteria.Duration = TimeSpan.FromSeconds(1.0);

        discoveryClient.FindProgressChanged += OnFindProgressChanged;
        discoveryClient.FindCompleted += OnFindCompleted;
        // The criteria object is also passed as the user state, which CancelAsync uses to identify
        // this find.
        discoveryClient.FindAsync(findCriteria, findCriteria);

        while (!searchCompleted)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // The handlers are removed before cancelling, so no further results are stored or
                // reported after a stop.
                discoveryClient.FindCompleted -= OnFindCompleted;
                discoveryClient.FindProgressChanged -= OnFindProgressChanged;
                discoveryClient.CancelAsync(findCriteria);
                return;
            }

            Thread.Sleep(100);
        }
    }

    private void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
    {
        try
        {
            EndpointDiscoveryMetadata metadata = e.EndpointDiscoveryMetadata;
            string remoteAddress = metadata.Address.Uri.Host;
            int port = metadata.Address.Uri.Port;
            string newRoutingLicense;
            if (licenseValidator.CheckFloatingServerExists(remoteAddress, port, out newRoutingLicense, out Uri endpointAddress))
            {
                // Add throws if this endpoint is already present. The catch below swallows that,
                // so a repeat is skipped without raising LicenseFound.
                networkLicenses.Add(endpointAddress, newRoutingLicense);
                // Copying the handler first keeps it from becoming null between the check and the
                // call.
                var eventHandler = LicenseFound;
                if (eventHandler != null)
                {
                    eventHandler(this, EventArgs.Empty);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void OnFindCompleted(object sender, FindCompletedEventArgs e)
    {
        searchCompleted = true;
    }

    public void StopDiscovery()
    {
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
        // A cancelled source can't be reset, so a fresh one lets a later StartDiscovery run.
        cancellationTokenSource = new CancellationTokenSource();
    }
}
