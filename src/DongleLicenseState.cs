/*
 * Describes the dongle licensing choice: the Dongle type, a title, text and image for display, and
 * a selectable flag. Unlike the cloud and trial states, its activation does not consult the
 * license validator.
 */
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.StatusHandlers;
using BriteVel.Core.Validators;
using BriteVel.Views;

internal class DongleLicenseState : LicenseMethod
{
    public override LicenseTypes LicenseType { get { return LicenseTypes.Dongle; } }

    public override string Name { get { return "Activate Your License"; } }
    public override string Description
    {
        get
        {
            return @"
You are environmentally switched on and will activate your product through our monitored dongle server by connecting to USB. 

For this type of licensing to work, we will need to install a small device driver on your workstation allowing us to communicate securely with your device.
  
Please click on Start Dongle Agent below to get started. The driver will also be installed at that time. Review the .config file for your options.";
        }
    }

    ///<inheritdoc />
    public override string ImageUrl { get { return "/images/admin-activate.png"; } }

    ///<inheritdoc />
    public override bool IsSelectable { get { return true; } }

    ///<inheritdoc />
    public override void Activate()
    {
        // Every activation goes straight to the dongle activation view, with no license status
        // checked here.
        NavigateTo<DongleActivationView>();
    }
}
