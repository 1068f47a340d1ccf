/*
 * Describes the license server choice and routes activation by the current license status. Unlike
 * the cloud and trial states, it reads the shared validator's status without verifying first.
 */
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.StatusHandlers;
using BriteVel.Core.Validators;
using BriteVel.Views;

internal class OfflineLicenseState : LicenseMethod
{
    /// <summary>
    /// Reports the Network license type, not a separate offline one, and pairs it with the network
    /// activation image.
    /// </summary>
    public override LicenseTypes LicenseType { get { return LicenseTypes.Network; } }
    public override string ImageUrl { get { return "/images/network-activate.png"; } }
    public override  string Name { get { return "Activate Your License"; } }
    public override string Description { get { return @"
You are environmentally switched on and will activate your product through our monitored license server by connecting to the network. The licensing system will automatically detect the first license server on your network, or you are able to provide it.
  
Please click Download License to get started."; } }

    ///<inheritdoc />
    public override bool IsSelectable { get { return true; } }

    ///<inheritdoc />
    public override void Activate()
    {
        var validator = ServiceFactory.Get<LicenseValidator>();

        // Only a Valid status reaches the evaluation views. A trial that is also expired goes to
        // the expired view, and any other Valid license, trial or not, goes to the evaluation
        // view. Any status that is not Valid goes to network activation.
        if (validator.GetStatus() == LicenseStatus.Valid)
        {
            if (validator.IsTrialEvaluation() && validator.IsExpired())
            {
                NavigateTo<OfflineExpiredView>();
                return;
            }

            NavigateTo<OfflineEvaluationView>();
            return;
        }

        NavigateTo<NetworkActivationView>();
    }
}
