/*
 * Shared base for expired-trial views that wires the Exit, Enter Key and Buy commands. On
 * deactivation it refreshes the connection flag and sets the title to the trial-expired message.
 * Enter Key posts a ViewChangeMessage asking for the CloudLicenseState activation type, and
 * subclasses can override RequestActivationView to choose another target.
 */
using System;
using Valdetra.Common.Helpers;

internal class LicenseViewModelBase2 : LicenseViewModelBase
{
    #region Constructors

    public LicenseViewModelBase2()
    {
        ExitCommand = new RelayCommand(ExitCommandExecuted);
        EnterKeyCommand = new RelayCommand(RequestActivationView);
        BuyCommand = new RelayCommand((obj) => Constants.StoreUrl.NavigateTo());
    }

    #endregion

    #region Properties

    /// <summary>
    /// Unlike ActivationViewModel and EvaluationViewModel, this defaults to false until
    /// OnDeactivated reads the validator.
    /// </summary>
    private bool _isConnected;
    public override bool IsConnected
    {
        get { return _isConnected; }
        protected set { _isConnected = value; }
    }

    private string _licenseInfo;
    public string LicenseInfo
    {
        get { return _licenseInfo; }
        set { _licenseInfo = value; }
    }

    private RelayCommand _enterKeyCommand;

    public RelayCommand EnterKeyCommand
    {
        get { return _enterKeyCommand; }
        set { _enterKeyCommand = value; }
    }

    private RelayCommand _buyCommand;

    public RelayCommand BuyCommand
    {
        get { return _buyCommand; }
        set { _buyCommand = value; }
    }

    private RelayCommand _exitCommand;

    public RelayCommand ExitCommand
    {
        get { return _exitCommand; }
        set { _exitCommand = value; }
    }

    #endregion

    #region Methods

    public override void OnDeactivated()
    {
        IsConnected = Validator.IsConnected;
        Title = Messages.TRIAL_EXPIRED;
    }

    private void ExitCommandExecuted(object obj)
    {
        // Ends the whole process at once with exit code 0 rather than closing only this view.
        Environment.Exit(0);
    }

    protected virtual void RequestActivationView(object obj)
    {
        EventBus
            .SendMessage(new ViewChangeMessage { ChangeToActivationType = typeof(CloudLicenseState) });
    }

    #endregion
}
