/*
 * Activates a license from the entered key, and after a successful check sends a view-change
 * message chosen by the resulting license type.
 */
using BriteVel.Core;

internal class LicenseChecker : LicenseActivationViewModel
{
    protected override async void ActivateAsync(object parameter)
    {
        if (await RunLicenseCheckAsync(CheckLicense))
        {
            if (Validator.LicenseType == LicenseTypes.None)
            {
                // With no license type after activation, a null view-change message is sent
                // instead of naming a view.
                EventBus.SendMessage<ViewChangeMessage>(null);
            }
            else
            {
                ViewChangeMessage message = new ViewChangeMessage();
                message.ViewType = typeof(CloudLicenseState);
                EventBus.SendMessage(message, null);
            }
        }
    }

    private void CheckLicense()
    {
        // The key is copied first so the validator holds it when ActivateLicense runs.
        Validator.ActivationKey = ActivationKey;
        Validator.ActivateLicense();
    }
}
