/*
 * View model for reaching a floating license server at a bound address and port. VerifyCommand
 * runs the validator's lookup on a background task and reports the outcome through IsBusy,
 * HasError, LicenseName and LicenseUri. Both commands report back through the optional closeMethod
 * callback: true after a successful lookup, false on cancel.
 */
using System;
using System.Threading.Tasks;

using Valdetra.Common.Helpers;
using BriteVel.Core.Validators;

internal class FloatingLicenseViewModel : Notifier
{
    private readonly FloatingLicenseValidator _floatingLicenseValidator;

    private bool _isBusy;
    private bool _hasError;
    private string _ipAddress;
    private string _licenseName;
    private Uri _licenseUri;

    #region Properties
    public string IpAddress
    {
        get => _ipAddress;
        set => _ipAddress = value;
    }

    public string LicenseName
    {
        get => _licenseName;
        private set => _licenseName = value;
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            NotifyPropertyChanged("IsBusy");
        }
    }

    public bool HasError
    {
        get => _hasError;
        set
        {
            _hasError = value;
            NotifyPropertyChanged("HasError");
        }
    }

    /// <summary>
    /// Port 80 is used until the user enters another value.
    /// </summary>
    private int _portNumber = 80;

    public int PortNumber
    {
        get => _portNumber;

        set => _portNumber = value;
    }

    public Uri LicenseUri
    {
        get => _licenseUri;
        private set => _licenseUri = value;
    }

    #endregion

    #region Relay Commands

    public RelayCommand VerifyCommand { get; }
    public RelayCommand CloseCommand { get; }

    #endregion

    public FloatingLicenseViewModel(FloatingLicenseValidator floatingLicenseValidator, Action<bool> closeMethod)
    {
        _floatingLicenseValidator = floatingLicenseValidator;

        // The command can run only when an address is entered and the port is positive; the lookup
        // runs on the thread pool so the caller is not blocked while it waits for the server.
        VerifyCommand = new RelayCommand(
            async o =>
            {
                await Task.Run(() =>
                {
                    IsBusy = true;
                    string licenseName;
                    Uri licenseUri;

                    // The out values are copied to the properties only when the call returns true;
                    // on failure they are ignored.
                    if (_floatingLicenseValidator.LaunchServerAndReadLicense(IpAddress, PortNumber, out licenseName, out licenseUri))
                    {
                        LicenseName = licenseName;
                        LicenseUri = licenseUri;

                        // A successful lookup leaves IsBusy true and hands true to the callback,
                        // if one was given.
                        if (closeMethod != null)
                        {
                            closeMethod(true);
                        }
                    }
                    else
                    {
                        // Failure clears busy and raises the error flag, so the user can change
                        // the address or port and retry.
                        HasError = true;
                        IsBusy = false;
                    }
                });
            },
            o => !string.IsNullOrWhiteSpace(IpAddress) && PortNumber > 0);

        // Reports false so the owner can tell a cancel from a successful lookup.
        CloseCommand = new RelayCommand(o =>
        {
            if (closeMethod == null)
            {
                return;
            }

            closeMethod(false);
        });
    }
}
