/*
 * Shows the details of an already activated license and lets the user deactivate or delete it.
 * OnDeactivated copies the key, connection state, remaining activations, expiry, client, license
 * type and product from the shared Validator into the private-set properties. It then derives two
 * visibility values and calls Refresh once at the end. Both commands run their validator call
 * through RunLicenseCheckAsync and post a ViewChangeMessage on the EventBus only when that check
 * returns true. OnActivated only shows the active-license notification.
 */
using System;
using System.Windows;
using Valdetra.Common.Helpers;
using BriteVel.Core;

internal class ActivationViewModel : LicenseViewModelBase
{
    #region Constructors

    public ActivationViewModel()
    {
        // The deactivate command sits in a readonly field, but DeleteCommand is assigned through
        // its public setter, so only the delete command can be replaced after construction.
        _deactivateCommand = new RelayCommand(this.DeactivateCommandExecuted);

        DeleteCommand = new RelayCommand(this.DeleteCommandExecuted);
    }

    #endregion

    #region Properties

    private string _activationKey;
    public string ActivationKey
    {
        get { return _activationKey; }
        private set
        {
            _activationKey = value;
        }
    }

    private string _licenseType;
    public string LicenseType
    {
        get { return _licenseType; }
        private set
        {
            _licenseType = value;
        }
    }

    private int _numOfSeats;
    public int NumOfSeats
    {
        get { return _numOfSeats; }
        private set
        {
            _numOfSeats = value;
        }
    }

    /// <summary>
    /// This starts as true, so bindings see a connected state until OnDeactivated copies
    /// Validator.IsConnected.
    /// </summary>
    private bool _isConnected = true;
    public override bool IsConnected
    {
        get { return _isConnected; }
        protected set { _isConnected = value; }
    }

    private int _remainingActivations;

    public int RemainingActivations
    {
        get { return _remainingActivations; }
        private set { _remainingActivations = value; }
    }

    private string _product;
    public string Product
    {
        get { return _product; }
        private set { _product = value; }
    }

    private string _expiryDate;
    public string ExpiryDate
    {
        get { return _expiryDate; }
        private set
        {
            _expiryDate = value;
        }
    }

    private string _clientInfo;
    public string ClientInfo
    {
        get { return _clientInfo; }
        private set
        {
            _clientInfo = value;
        }
    }

    private Visibility _numOfSeatsVisibility;
    public Visibility NumOfSeatsVisibility
    {
        get { return _numOfSeatsVisibility; }
        private set
        {
            _numOfSeatsVisibility = value;
        }
    }

    private Visibility _clientInfoVisibility;
    public Visibility ClientInfoVisibility
    {
        get { return _clientInfoVisibility; }
        private set
        {
            _clientInfoVisibility = value;
        }
    }

    private readonly RelayCommand _deactivateCommand;
    public RelayCommand DeactivateCommand
    {
        get { return _deactivateCommand; }
    }

    private RelayCommand _deleteCommand;
    public RelayCommand DeleteCommand
    {
        get { return _deleteCommand; }
        set { _deleteCommand = value; }
    }

    #endregion

    #region Methods

    public override void OnActivated()
    {
        ShowNotification(Messages.LICENSE_ACTIVE, BinaryState.Info);
    }

    public override void OnDeactivated()
    {
        ActivationKey = Validator.ActivationKey;
        IsConnected = Validator.IsConnected;
        RemainingActivations = Validator.AvailableLicenses;
        ExpiryDate = Validator.ExpiryDate;
        ClientInfo = Validator.CurrentUser;
        LicenseType = Validator.LicenseType.ToString();
        Product = Validator.DefaultProductVersion;

        // The seat count shows only when the remaining-activation count is above zero. A value of
        // 0 or below hides it, and Hidden still keeps its layout space.
        NumOfSeatsVisibility = RemainingActivations > 0 ? Visibility.Visible : Visibility.Hidden;
        // Client info is visible only for the Floating and Standalone license types; every other
        // type hides it.
        ClientInfoVisibility =
            Validator.LicenseType == LicenseTypes.Floating || Validator.LicenseType == LicenseTypes.Standalone
                ? Visibility.Visible
                : Visibility.Hidden;

        // None of the setters above raises a change notification, so this call comes after all the
        // assignments.
        Refresh();
    }

    /// <summary>
    /// The view change is sent only when RunLicenseCheckAsync reports success for DeleteLicense,
    /// which calls Validator.DeleteLicense(true).
    /// </summary>
    private async void DeleteCommandExecuted(object obj)
    {
        if (await RunLicenseCheckAsync(DeleteLicense))
            EventBus.SendMessage(new ViewChangeMessage());
    }

    private async void DeactivateCommandExecuted(object obj)
    {
        if (await RunLicenseCheckAsync(DeactivateLicense))
        {
            // The activation flag is cleared before the view change goes out. Files are purged
            // afterwards, and only when the default product version differs from the validator's
            // product version.
            Validator.IsActivated = false;
            EventBus.SendMessage(new ViewChangeMessage());
            if (Validator.DefaultProductVersion != Validator.ProductVersion)
                Validator.PurgeAllFiles();
        }
    }

    private void DeleteLicense()
    {
        Validator.DeleteLicense(true);
    }

    private void DeactivateLicense()
    {
        Validator.DeactivateLicense();
    }

    #endregion
}
