/*
 * Describes the trial licensing choice. On activation it verifies the trial license on the shared
 * validator and picks a trial view. The branch depends first on whether the status is known after
 * verifying, then on the verify result, the trial flag and expiry.
 */
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.StatusHandlers;
using BriteVel.Core.Validators;
using BriteVel.Views;

internal class TrialLicenseState : LicenseMethod
{
    public override string Name { get { return "Activate Your Trial"; } }
    public override string Description { get { return @"
Thank you for trying our product! 

We trust that you will find this offering full of features that will save you time and increase your efficiency.
To get started you need to provide some information about your computer; just fill in the details on the window."; } }
    public override string ImageUrl { get { return "/images/trial.png"; } }
    public override LicenseTypes LicenseType { get { return LicenseTypes.Trial; } }
    public override bool IsSelectable { get { return true; } }

    ///<inheritdoc />
    public override void Activate()
    {
        var validator = ServiceFactory.Get<LicenseValidator>();

        var verified = validator.VerifyLicense(LicenseTypes.Trial);
        validator.Forget();

        // A known status leads either to resetting the trial or to asking for activation. An
        // Unknown status falls back to the validator's own trial and expiry flags.
        if (validator.GetStatus() != LicenseStatus.Unknown)
        {
            // When verify returned true but the status is not Valid, the license type is set to
            // Trial and the license is deleted before the evaluation view is shown. A Valid status
            // or a failed verify goes to trial activation instead.
            if (verified && validator.GetStatus() != LicenseStatus.Valid)
            {
                validator.SetLicenseType(LicenseTypes.Trial);
                validator.Delete();
                NavigateTo<TrialEvaluationView>();
            }
            else
            {
                NavigateTo<TrialActivationView>();
            }
        }
        else
        {
            if (validator.IsTrialEvaluation())
            {
                if (validator.IsExpired())
                {
                    NavigateTo<TrialExpiredView>();
                }
                else
                {
                    NavigateTo<TrialEvaluationView>();
                }
            }
            else
            {
                // The result of RequiresActivation is discarded, so the activation view is shown
                // whether it returns true or false.
                validator.RequiresActivation();
                NavigateTo<TrialActivationView>();
            }
        }
    }
}
