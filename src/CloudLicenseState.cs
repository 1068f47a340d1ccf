/*
 * Describes the cloud activation choice shown to the user. When activated, it verifies against the
 * cloud type on the shared license validator and then picks the next view. The outcome is tested
 * in a fixed order: status, need for activation, expiry, trial, and finally whether the license is
 * activated.
 */
using System.Collections.Generic;
using System.Linq;
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.StatusHandlers;
using BriteVel.Core.Validators;
using BriteVel.Views;

internal class CloudLicenseState : LicenseMethod
{
    public override LicenseTypes LicenseType { get { return LicenseTypes.Cloud; } }
    public override string Name { get { return "Activate Your License"; } }
    public override string Description
    {
        get
        {
            return @" This system is always online and will automatically connect and activate your license from our New Age Cloud Licensing Server based on your Access Control List (ACL). You can also what-if and test other modes in the Diagnostics Tab in BriteVel.exe or delete licensing from Help | Licensing.

        Please click on the activation button below to get started.";
        }
    }
    public override string ImageUrl { get { return "/images/cloud-activate.png"; } }

    ///<inheritdoc />
    public override bool IsSelectable { get { return true; } }

    ///<inheritdoc />
    public override void Activate()
    {
        var validator = ServiceFactory.Get<LicenseValidator>();

        // The verify result is ignored, because the checks below read their state from the
        // validator. Forget is called after verifying and before any status query.
        validator.VerifyLicense(LicenseTypes.Cloud);
        validator.Forget();

        // Order matters here. A license that is not Valid, or that still needs activation, goes to
        // the activation view before expiry or trial are checked. So an expired license that is
        // not Valid never reaches the expired view.
        if (validator.GetStatus() != LicenseStatus.Valid)
        {
            NavigateTo<CloudActivationView>();
            return;
        }

        if (validator.RequiresActivation())
        {
            NavigateTo<CloudActivationView>();
            return;
        }

        if (validator.IsExpired())
        {
            NavigateTo<CloudExpiredView>();
            return;
        }

        if (validator.IsTrialEvaluation())
        {
            NavigateTo<TrialEvaluationView>();
            return;
        }

        // A Valid, unexpired, non-trial license that reports itself activated shows the active
        // view. Anything else falls through to the activation view below.
        if (validator.IsActivated() && !validator.RequiresActivation())
        {
            NavigateTo<CloudActiveLicenseView>();
            return;
        }

        NavigateTo<CloudActivationView>();
    }
}
