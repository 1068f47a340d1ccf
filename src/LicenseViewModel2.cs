/*
 * A view model for the network license screen: it keeps a list of license servers, the selected
 * entry and the connection state, and drives connect, disconnect, borrow, return, scan, add and
 * delete through the shared Validator and its FloatingLicenseValidator. OnActivated rebuilds the
 * list from the validator's stored server info and reselects the last-used server. ScanAsync
 * merges discovered servers into the same list. Each command runs an async method that wraps the
 * validator work in RunLicenseCheckAsync and acts only on its bool result. Setting SelectedLicense
 * always refreshes the IP and port text fields, and successful operations post a ViewChangeMessage
 * on the EventBus to change views.
 */
using Valdetra.Common.Helpers;
using BriteVel.Common;
using BriteVel.Core;
using BriteVel.Core.Validators;
using BriteVel.Models;
using BriteVel.Views;
using System;
using System.Linq;
using System.Threading.Tasks;

internal partial class LicenseViewModel2 : LicenseViewModelBase
{
    #region Fields
    /// <summary>
    /// Backs the read-only IsConnected override, which ConnectCommand's can-execute check also
    /// reads.
    /// </summary>
    private bool _isConnected = false;
    /// <summary>
    /// Visibility flags for the action buttons; at the start only Connect is visible, until
    /// something sets these through their properties.
    /// </summary>
    private bool _isDisconnectVisible = false;
    private bool _isConnectVisible = true;
    private bool _isBorrowLicenseVisible = false;
    private bool _isReturnLicenseVisible = false;
    private string _imageSource;
    private string _statusText;
    private string _errorMessage;
    /// <summary>
    /// Backs SelectedLicense, whose setter also copies the entry's host and port into the text
    /// fields.
    /// </summary>
    private NetworkLicense _selectedLicense;
    private string _selectedIpAddress;
    private string _selectedLicenseName;
    /// <summary>
    /// Kept as a string so it can be set to empty when the list runs out of entries.
    /// </summary>
    private string _selectedPort;
    /// <summary>
    /// Created lazily on the first scan and then reused; OnRefresh stops it but keeps the instance.
    /// </summary>
    private LicenseDiscovery _licenseDiscovery;
    /// <summary>
    /// Created once and never replaced, so bound views keep the same instance; it is only cleared
    /// and refilled.
    /// </summary>
    private readonly ThreadSafeObservableCollection<NetworkLicense> _licenseList = new ThreadSafeObservableCollection<NetworkLicense>();
    #endregion

    #region RelayCommand
    private readonly RelayCommand _connectCommand;
    private readonly RelayCommand _disconnectCommand;
    private readonly RelayCommand _borrowLicenseCommand;
    private readonly RelayCommand _returnLicenseCommand;
    private readonly RelayCommand _scanCommand;
    private readonly RelayCommand _deleteStoredLicenseCommand;
    private readonly RelayCommand _addNewLicenseCommand;
    #endregion

    #region Properties
    public override bool IsConnected { get { return _isConnected; } }
    public bool IsDisconnectVisible
    {
        get
        {
            return _isDisconnectVisible;
        }
        set
        {
            _isDisconnectVisible = value;
            OnPropertyChanged(nameof(IsDisconnectVisible));
        }
    }
    public bool IsConnectVisible
    {
        get
        {
            return _isConnectVisible;
        }
        set
        {
            _isConnectVisible = value;
            OnPropertyChanged(nameof(IsConnectVisible));
        }
    }
    public bool IsBorrowLicenseVisible
    {
        get
        {
            return _isBorrowLicenseVisible;
        }
        set
        {
            _isBorrowLicenseVisible = value;
            OnPropertyChanged(nameof(IsBorrowLicenseVisible));
        }
    }
    public bool IsReturnLicenseVisible
    {
        get
        {
            return _isReturnLicenseVisible;
        }
        set
        {
            _isReturnLicenseVisible = value;
            OnPropertyChanged(nameof(IsReturnLicenseVisible));
        }
    }
    public NetworkLicense SelectedLicense
    {
        get
        {
            return _selectedLicense;
        }
        // Raises the change before refreshing the details, so listeners see the new license and
        // then the new host and port. A null value leaves the old IP and port text in place.
        set
        {
            _selectedLicense = value;
            OnPropertyChanged(nameof(SelectedLicense));

            // Update text fields
            UpdateSelectedLicenseDetails();
        }
    }
    public string ErrorMessage
    {
        get
        {
            return _errorMessage;
        }
        set
        {
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }
    public string ImageSource
    {
        get
        {
            return _imageSource;
        }
        set
        {
            _imageSource = value;
            OnPropertyChanged(nameof(ImageSource));
        }
    }
    public string StatusText
    {
        get
        {
            return _statusText;
        }
        set
        {
            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }
    public string SelectedIpAddress
    {
        get
        {
            return _selectedIpAddress;
        }
        set
        {
            _selectedIpAddress = value;
            OnPropertyChanged(nameof(SelectedIpAddress));
        }
    }
    public string SelectedPort
    {
        get
        {
            return _selectedPort;
        }
        set
        {
            _selectedPort = value;
            OnPropertyChanged(nameof(SelectedPort));
        }
    }
    public string SelectedLicenseName
    {
        get
        {
            return _selectedLicenseName;
        }
        set
        {
            _selectedLicenseName = value;
            OnPropertyChanged(nameof(SelectedLicenseName));
        }
    }
    public ThreadSafeObservableCollection<NetworkLicense> LicenseList { get { return _licenseList; } }
    public RelayCommand ConnectCommand { get { return _connectCommand; } }
    public RelayCommand DisconnectCommand { get { return _disconnectCommand; } }
    public RelayCommand BorrowLicenseCommand { get { return _borrowLicenseCommand; } }
    public RelayCommand ReturnLicenseCommand { get { return _returnLicenseCommand; } }
    public RelayCommand ScanCommand { get { return _scanCommand; } }
    public RelayCommand DeleteStoredLicenseCommand { get { return _deleteStoredLicenseCommand; } }
    public RelayCommand AddNewLicenseCommand { get { return _addNewLicenseCommand; } }
    #endregion

    #region Constructor
    public LicenseViewModel2() : base()
    {
        // Initialize commands
        _scanCommand = new RelayCommand(async (parameter) => await ScanAsync());
        // Connect is enabled only with a selection and while not connected, and Delete only with a
        // selection; the other commands are always enabled.
        _connectCommand = new RelayCommand(async (parameter) => await ConnectAsync(), (parameter) => (SelectedLicense != null && !IsConnected));
        _disconnectCommand = new RelayCommand(async (parameter) => await DisconnectAsync());
        _borrowLicenseCommand = new RelayCommand(async (parameter) => await BorrowLicenseAsync());
        _returnLicenseCommand = new RelayCommand(async (parameter) => await ReturnLicenseAsync());
        _deleteStoredLicenseCommand = new RelayCommand((parameter) => DeleteStoredLicense(), (parameter) => (SelectedLicense != null));
        _addNewLicenseCommand = new RelayCommand((parameter) => AddNewLicense());
    }
    #endregion

    #region IViewModel
    // Called when ViewModel is activated
    public override void OnActivated()
    {
        // Validate dependencies
        var floatingLicenseValidator = Validator.FloatingLicenseValidator;
        // With no floating validator the list is left untouched, and only the notification logic
        // below runs, which tolerates the null.
        if (floatingLicenseValidator != null)
        {
            if (floatingLicenseValidator.ServerInfo.Count > 0)
            {
                // Cleared first so that activating the view again does not duplicate the stored
                // entries.
                LicenseList.Clear();

                // Populate list
                foreach (var license in floatingLicenseValidator.ServerInfo)
                {
                    LicenseList.Add(new NetworkLicense(license.Key, license.Value));
                }

                // Select last known network license
                SelectedLicense = LicenseList.LastOrDefault((srv) => srv.LicenseName == floatingLicenseValidator.LicenseName && srv.Uri.Host == floatingLicenseValidator.ServerAddress && srv.Uri.Port == floatingLicenseValidator.ServerPort);

                // Select first license if last known license is not present
                if (SelectedLicense == null)
                {
                    // Fallback when no entry matches the stored name, host and port together. The
                    // list cannot be empty here because ServerInfo had entries, so First does not
                    // throw. SelectedLicenseName still takes the stored name even when this
                    // fallback picks a different entry.
                    SelectedLicense = LicenseList.First();
                }

                // Update linked fields
                SelectedLicenseName = floatingLicenseValidator.LicenseName;
            }
            else
            {
                // With no stored servers the selection is cleared, but the IP and port text keep
                // their previous values.
                SelectedLicense = null;
            }

            // Marks the validator active and copies its connection state into this view model
            // before the IsConnected check below.
            floatingLicenseValidator.IsActive = true;
            SetConnected(floatingLicenseValidator.IsConnected);
        }

        // Check state
        if (IsConnected)
        {
            // Re-validates when connected but the current license type is not floating, then
            // reports success in either case.
            if (Validator.LicenseType != LicenseTypes.Floating)
            {
                // Re-validate
                Validator.Validate();
            }
            ShowNotification(FloatingLicenseValidator.LicenseOk, BinaryState.Success);
            return;
        }

        // A missing validator or empty status text yields the generic no-connection message;
        // otherwise the validator's own status text is shown.
        if (string.IsNullOrEmpty(floatingLicenseValidator?.ConnectionStatusText))
        {
            ShowNotification(FloatingLicenseValidator.NoConnection, BinaryState.Failure);
            return;
        }
        ShowNotification(floatingLicenseValidator.ConnectionStatusText, BinaryState.Failure);
    }

    internal override void OnRefresh()
    {
        // Only stops discovery; the instance and its Changed subscription stay for the next scan.
        _licenseDiscovery?.Stop();
    }
    #endregion

    #region Methods
    private async Task<bool> ScanAsync()
    {
        // Discover available servers
        var floatingLicenseValidator = Validator.FloatingLicenseValidator;
        // Creating the discovery once keeps the Changed handler attached only once, however many
        // scans run.
        if (_licenseDiscovery == null)
        {
            _licenseDiscovery = new LicenseDiscovery(floatingLicenseValidator);
            _licenseDiscovery.Changed += LicenseDiscoveryChanged;
        }

        // Disable UI
        SendBusyState(true, true);
        // Discovery failures are swallowed, so the scan still merges whatever servers were found
        // and clears the busy state below.
        try
        {
            await _licenseDiscovery.StartDiscovery();
        }
        catch
        {
            // Do nothing...
        }

        // Comparing a null count with 0 gives false, so a missing discovery object or server list
        // skips the merge.
        if (_licenseDiscovery?.Servers?.Count > 0)
        {
            // Entries are matched on name, host and port together; for example, the same name on
            // port 5000 and port 5001 gives two entries.
            foreach (var server in _licenseDiscovery.Servers)
            {
                // Add if the host is not present already
                if (!LicenseList.Any((srv) => srv.LicenseName == server.Key && srv.Uri.Host == server.Value.Host && srv.Uri.Port == server.Value.Port))
                {
                    LicenseList.Add(new NetworkLicense(server.Key, server.Value));
                }
            }

            // Update selected license
            SelectedLicense = LicenseList.FirstOrDefault();
            // Saves the whole merged list, not just the new entries, after moving the selection to
            // the first entry.
            floatingLicenseValidator.SaveNetworkLicenses(LicenseList);
        }
        SendBusyState(false, false);
        // Always returns true, whether or not any servers were found.
        return true;
    }

    private void LicenseDiscoveryChanged(object sender, EventArgs e)
    {
        // Raised by the discovery as it progresses; the status text shows how many servers it
        // currently holds.
        StatusText = string.Format(FloatingLicenseValidator.ServersFoundFormat, _licenseDiscovery.Servers.Count);
    }

    private void UpdateSelectedLicenseDetails()
    {
        if (SelectedLicense == null)
        {
            return;
        }

        // The port is stored as text, for example 27000 becomes "27000".
        var serverUri = SelectedLicense.Uri;
        SelectedIpAddress = serverUri.Host;
        SelectedPort = serverUri.Port.ToString();
    }

    private async Task ReturnLicenseAsync()
    {
        var floatingLicenseValidator = Validator.FloatingLicenseValidator;
        // Reconnects with the parameterless ConnectToServer and returns the license in a single
        // checked step.
        var returned = await RunLicenseCheckAsync(() =>
        {
            // Return license
            floatingLicenseValidator.ConnectToServer();
            floatingLicenseValidator.ReturnLicense();
        });
        if (returned)
        {
            // The result of stopping is ignored; the type switch, re-validation and navigation
            // happen whenever the return itself succeeded.
            await RunLicenseCheckAsync(() => floatingLicenseValidator.Stop());
            Validator.LicenseType = LicenseTypes.Floating;
            Validator.Validate();
            EventBus.SendMessage<ViewChangeMessage>(null);
        }
    }

    /// <summary>
    /// BorrowLicense returns nothing, so this branch depends only on the result of
    /// RunLicenseCheckAsync. On success the view model drops its connected state, marks the license
    /// as borrowed and floating, and switches to the offline license view.
    /// </summary>
    private async Task BorrowLicenseAsync()
    {
        // Request license
        if (await RunLicenseCheckAsync(BorrowLicense))
        {
            SetConnected(false);
            Validator.LicenseType = LicenseTypes.Borrowed;
            Validator.IsFloating = true;
            Validator.Validate();

            var message = new ViewChangeMessage();
            message.ViewType = typeof(OfflineLicenseMethod);
            EventBus.SendMessage<ViewChangeMessage>(message, null);
        }
    }

    private async Task DisconnectAsync()
    {
        // DisconnectFromServer catches its own exceptions and shows them.
        var disconnected = await RunLicenseCheckAsync(DisconnectFromServer);
        // Clears the connection state whether or not the disconnect succeeded; it navigates home
        // only on success.
        SetConnected(false);
        if (disconnected)
        {
            // Redirect to start view
            var message = new ViewChangeMessage();
            message.NavigateHome = true;
            EventBus.SendMessage<ViewChangeMessage>(message, null);
        }
    }

    private async Task ConnectAsync()
    {
        bool connected = false;
        // Clears the connection state before trying, so a failed attempt never leaves the view
        // showing as connected.
        SetConnected(false);
        if (SelectedLicense == null)
        {
            return;
        }

        connected = await RunLicenseCheckAsync(() =>
        {
            // Connect to server
            var serverUri = SelectedLicense.Uri;
            // Uses the selection's host and port. Validation runs only after a successful
            // connection, and it counts as success only if a local RSA license is then present.
            connected = Validator.FloatingLicenseValidator.ConnectToServer(serverUri.Host, serverUri.Port);
            if (connected)
            {
                try
                {
                    // Validate license
                    Validator.ValidateLicense();
                    connected = Validator.FloatingLicenseValidator.HasLocalRsaLicense;
                }
                catch (LmFloatingException e)
                {
                    // Display error
                    Validator.StatusMessage = e.Message;
                    // A floating-license error puts the exception text in StatusMessage before the
                    // failure notification; the general catch below uses the connection status
                    // text instead.
                    ShowNotification(Validator.ValidateLicense(), BinaryState.Failure);
                }
                catch
                {
                    Validator.StatusMessage = Validator.FloatingLicenseValidator.ConnectionStatusText;
                    ShowNotification(Validator.ValidateLicense(), BinaryState.Failure);
                }
            }
        });

        if (connected)
        {
            // Copies the validator's actual connection state rather than assuming the connection
            // holds.
            SetConnected(Validator.FloatingLicenseValidator.IsConnected);
            Validator.LicenseType = LicenseTypes.Floating;
            Validator.IsFloating = true;
            Validator.Validate();
            EventBus.SendMessage<ViewChangeMessage>(null);
            return;
        }
        SetConnected(false);
    }

    private void DeleteStoredLicense()
    {
        if (SelectedLicense == null)
        {
            return;
        }

        // Validate dependencies
        var floatingLicenseValidator = Validator.FloatingLicenseValidator;
        if (floatingLicenseValidator == null)
        {
            return;
        }

        // A selection that is not in the list is ignored. Otherwise the stored copy is deleted by
        // its Uri before the list entry is removed.
        if (LicenseList.Contains(SelectedLicense))
        {
            // Remove license
            floatingLicenseValidator.DeleteStoredLicense(SelectedLicense.Uri);
            LicenseList.Remove(SelectedLicense);
            if (LicenseList.Count > 0)
            {
                SelectedLicense = LicenseList.First();
                return;
            }

            // The fields are cleared here because setting SelectedLicense to null does not clear
            // the IP and port text.
            SelectedLicense = null;
            SelectedIpAddress = string.Empty;
            SelectedPort = string.Empty;
        }
    }

    private void AddNewLicense()
    {
        // Validate dependencies
        var floatingLicenseValidator = Validator.FloatingLicenseValidator;
        if (floatingLicenseValidator == null)
        {
            return;
        }

        // The dialog is owned by an ActivationView from Views.Create; ShowDialog returns a
        // nullable bool, and only an explicit true adds the server.
        var activationView = Views.Create<ActivationView>();
        var addNewNetworkLicenseView = new AddNewNetworkLicenseView(floatingLicenseValidator);
        addNewNetworkLicenseView.Owner = activationView;

        // Open dialog and fetch result
        var result = addNewNetworkLicenseView.ShowDialog();
        if (result.HasValue && result.Value)
        {
            // Duplicates are found by name only, unlike the scan, which compares name, host and
            // port. A new entry becomes the selection and the whole list is saved.
            if (!LicenseList.Any((srv) => srv.LicenseName == addNewNetworkLicenseView.SelectedServer.Name))
            {
                LicenseList.Add(new NetworkLicense(addNewNetworkLicenseView.SelectedServer.Name, addNewNetworkLicenseView.SelectedServer.Uri));
                SelectedLicense = LicenseList.Last();
                floatingLicenseValidator.SaveNetworkLicenses(LicenseList);
            }
        }
    }

    private void BorrowLicense()
    {
        string licenseKey = null;
        string activationKey = null;
        // Both keys are filled through ref; they are stored only when the borrow returns true, and
        // a false result stores nothing and raises nothing here.
        if (Validator.FloatingLicenseValidator.BorrowLicense(ref licenseKey, ref activationKey))
        {
            Validator.StoreLicenseKeys(licenseKey, activationKey);
        }
    }

    private void DisconnectFromServer()
    {
        try
        {
            // Disconnects first, then resets the license type and the floating flag, re-validates
            // and saves the state. If the disconnect throws, none of the later steps run and the
            // error text is shown.
            Validator.FloatingLicenseValidator.DisconnectFromServer();
            Validator.LicenseType = LicenseTypes.None;
            Validator.IsFloating = false;
            Validator.Validate();
            Validator.SaveState();
        }
        catch (Exception e)
        {
            ShowNotification(Validator.ErrorText + e.Message, BinaryState.Failure);
        }
    }
    #endregion
}
