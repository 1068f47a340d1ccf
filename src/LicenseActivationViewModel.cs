using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using BriteVel.Common;
using BriteVel.Core;
using BriteVel.Views;

/// <summary>
/// View model for the license activation view.
/// </summary>
/// <seealso cref="LicenseViewModelBase" />
internal class LicenseActivationViewModel : LicenseViewModelBase
{
    /// <summary>
    /// The activation key.
    /// </summary>
    private string activationKey;
    /// <summary>
    /// The computer identifier.
    /// </summary>
    private string computerIdentifier;
    /// <summary>
    /// The computer bound key.
    /// </summary>
    private string computerBoundKey;
    /// <summary>
    /// The is offline mode
    /// </summary>
    private bool isOfflineMode;
    /// <summary>
    /// The is online mode
    /// </summary>
    private bool isOnlineMode;
    /// <summary>
    /// The offline mode visibility
    /// </summary>
    private Visibility offlineModeVisibility;

    /// <summary>
    /// The activate command.
    /// </summary>
    private RelayCommand activateCommand;
    /// <summary>
    /// The proxy command
    /// </summary>
    private RelayCommand proxyCommand;
    /// <summary>
    /// The paste command
    /// </summary>
    private RelayCommand pasteCommand;
    /// <summary>
    /// The contact command
    /// </summary>
    private RelayCommand contactCommand;
    /// <summary>
    /// The offline activation command
    /// </summary>
    private RelayCommand offlineActivationCommand;

    /// <summary>
    /// Gets or sets the activation key.
    /// </summary>
    /// <value>The activation key.</value>
    public string ActivationKey
    {
        get { return this.activationKey; }
        set
        {
            this.activationKey = this.ActivationKeyFilter(value);
            this.NotifyPropertyChanged("ActivationKey");
        }
    }
    /// <summary>
    /// Gets or sets the computer identifier.
    /// </summary>
    /// <value>The computer identifier.</value>
    public string ComputerIdentifier
    {
        get { return this.computerIdentifier; }
        set
        {
            this.computerIdentifier = value;
            this.NotifyPropertyChanged("ComputerIdentifier");
        }
    }

    /// <summary>
    /// Gets or sets the computer bound key.
    /// </summary>
    /// <value>The computer bound key.</value>
    public string ComputerBoundKey
    {
        get { return this.computerBoundKey; }
        set
        {
            this.computerBoundKey = value;
            this.NotifyPropertyChanged("ComputerBoundKey");
            this.ActivateCommand.RaiseCanExecuteChanged();
        }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is online mode.
    /// </summary>
    /// <value><c>true</c> if this instance is online mode; otherwise, <c>false</c>.</value>
    public bool IsOnlineMode
    {
        get { return this.isOnlineMode; }
        set
        {
            this.isOnlineMode = value;
            this.NotifyPropertyChanged("IsOnlineMode");
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is offline mode.
    /// </summary>
    /// <value><c>true</c> if this instance is offline mode; otherwise, <c>false</c>.</value>
    public bool IsOfflineMode
    {
        get { return this.isOfflineMode; }
        set
        {
            this.isOfflineMode = value;
            this.OfflineModeVisibility = this.isOfflineMode ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Gets or sets the offline mode visibility.
    /// </summary>
    /// <value>The offline mode visibility.</value>
    public Visibility OfflineModeVisibility
    {
        get { return this.offlineModeVisibility; }
        set
        {
            this.offlineModeVisibility = value;
            this.NotifyPropertyChanged("OfflineModeVisibility");
        }
    }
    /// <summary>
    /// Gets or sets the activate command.
    /// </summary>
    /// <value>The activate command.</value>
    public RelayCommand ActivateCommand
    {
        get { return this.activateCommand; }
        set { this.activateCommand = value; }
    }

    /// <summary>
    /// Gets or sets the proxy command.
    /// </summary>
    /// <value>The proxy command.</value>
    public RelayCommand ProxyCommand
    {
        get { return this.proxyCommand; }
        set { this.proxyCommand = value; }
    }

    /// <summary>
    /// Gets or sets the paste command.
    /// </summary>
    /// <value>The paste command.</value>
    public RelayCommand PasteCommand
    {
        get { return this.pasteCommand; }
        set { this.pasteCommand = value; }
    }

    /// <summary>
    /// Gets or sets the contact command.
    /// </summary>
    /// <value>The contact command.</value>
    public RelayCommand ContactCommand
    {
        get { return this.contactCommand; }
        set { this.contactCommand = value; }
    }
    /// <summary>
    /// Gets or sets the offline activation command.
    /// </summary>
    /// <value>The offline activation command.</value>
    public RelayCommand OfflineActivationCommand
    {
        get { return this.offlineActivationCommand; }
        set { this.offlineActivationCommand = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseActivationViewModel"/> class.
    /// </summary>
    public LicenseActivationViewModel()
    {
        this.IsOnlineMode = true;
        this.offlineModeVisibility = Visibility.Hidden;
        this.ActivateCommand = new RelayCommand(this.ActivateAsync, this.CanExecuteActivation);
        this.ProxyCommand = new RelayCommand(this.OnProxyCommandExecute);
        this.PasteCommand = new RelayCommand(this.OnPasteCommandExecute);
        this.ContactCommand = new RelayCommand(this.OnContactCommandExecute);
        this.OfflineActivationCommand = new RelayCommand(this.OnOfflineActivationCommandExecute);
        this.OnApplyOfflineMode();
    }

    /// <summary>
    /// Called when the paste command is executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    private void OnPasteCommandExecute(object parameter)
    {
        try
        {
            this.ActivationKey = Clipboard.GetText();
        }
        catch
        {
        }
    }

    /// <summary>
    /// The activation key filter.
    /// The key may be pasted in a document with line breaks that is why we need the filter.
    /// </summary>
    /// <param name="key">The activation key.</param>
    /// <returns></returns>
    private string ActivationKeyFilter(string key)
    {
        key = key.Split(new char[] { '\n', '\r' }).FirstOrDefault();

        if (key != null && key.Contains("-"))
        {
            return key;
        }

        StringBuilder resultBuilder = new StringBuilder();

        if (key != null)
        {
            int length = key.Length;
            int count = 0;

            for (int index = 0; index < length; index++)
            {
                char currentChar = key[index];

                if (char.IsLetterOrDigit(currentChar))
                {
                    count++;
                    resultBuilder.Append(currentChar);

                    if (index != length - 1 && count % 4 == 0)
                    {
                        resultBuilder.Append("-");
                    }
                }
            }
        }

        return resultBuilder.ToString().ToUpper();
    }

    /// <summary>
    /// Resets the activation state when the view is left.
    /// </summary>
    public override void OnDeactivated()
    {
        this.activationKey = this.Validator.ActivationKey;
        this.NotifyPropertyChanged("ActivationKey");
        this.ComputerBoundKey = string.Empty;
        this.IsOnlineMode = true;
        this.IsOfflineMode = false;
        this.ComputerIdentifier = this.Validator.GetComputerId();
    }

    /// <summary>
    /// Determine whether the activation can be executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    /// <returns>True if the activation can be executed, false otherwise.</returns>
    private bool CanExecuteActivation(object parameter)
    {
        if (this.IsOfflineMode)
        {
            if (!string.IsNullOrEmpty(this.ActivationKey))
            {
                return !string.IsNullOrEmpty(this.ComputerBoundKey);
            }
            return false;
        }

        return !string.IsNullOrEmpty(this.ActivationKey);
    }

    /// <summary>
    /// Called when the activate command is executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    protected virtual async void ActivateAsync(object parameter)
    {
        bool hasFailed = false;
        int attemptCount = this.Validator.LicenseMagicNumber;
        bool activated = false;
        bool versionsExhausted = false;
        int defaultVersion = this.Validator.DefaultProductVersion;

        while (true)
        {
            if (this.IsOnlineMode)
            {
                activated = await this.RunLicenseCheckAsync(() =>
                {
                    try
                    {
                        this.Validator.GetErrorMessage();
                        this.Validator.ActivateLicense(this.ActivationKey);

                        if (!string.IsNullOrEmpty(this.Validator.LastActivationError))
                        {
                            this.Validator.ErrorMessage = this.Validator.LastActivationError;
                            this.ShowMessage(this.Validator.GetErrorMessage(), BinaryState.Error);
                            return;
                        }

                        this.Validator.ActivatedProductVersion = attemptCount;
                        this.Validator.SaveLicense();
                    }
                    catch (LicenseManagerException ex)
                    {
                        this.Validator.ErrorMessage = ex.Message;
                        hasFailed = true;
                    }
                    catch (Exception ex)
                    {
                        this.Validator.ErrorMessage = ex.Message;
                        hasFailed = true;
                    }
                });
            }
            else
            {
                activated = await this.RunLicenseCheckAsync(() =>
                {
                    try
                    {
                        this.Validator.KeyActivation(this.ActivationKey, this.ComputerBoundKey);
                        this.Validator.ActivatedProductVersion = attemptCount;
                        this.Validator.SaveLicense();
                    }
                    catch (LicenseManagerException ex)
                    {
                        this.Validator.ErrorMessage = ex.Message;
                        hasFailed = true;
                    }
                    catch (Exception ex)
                    {
                        this.Validator.ErrorMessage = ex.Message;
                        hasFailed = true;
                    }
                });
            }

            if (!activated)
            {
                if (attemptCount < defaultVersion)
                {
                    attemptCount = defaultVersion;
                    this.Validator.LicenseMagicNumber = attemptCount;
                    Thread.Sleep(1000);
                }
                else if (attemptCount >= defaultVersion && attemptCount < this.Validator.ExtendedProductVersion)
                {
                    attemptCount = attemptCount + 1;
                    this.Validator.LicenseMagicNumber = attemptCount;
                    Thread.Sleep(1000);
                }
                else
                {
                    this.Validator.ResetProductVersion();
                    versionsExhausted = true;
                }
            }

            if (activated || versionsExhausted || hasFailed)
            {
                break;
            }
        }

        if (hasFailed)
        {
            this.ShowMessage(this.Validator.GetErrorMessage(), BinaryState.Error);
        }
        else if (activated)
        {
            if (this.Validator.LicenseType == LicenseTypes.KEY)
            {
                this.EventBus.SendMessage<ViewChangeMessage>((Action<Action>)null);
            }
            else
            {
                ViewChangeMessage message = new ViewChangeMessage();
                message.StateType = typeof(TrialLicenseState);
                this.EventBus.SendMessage<ViewChangeMessage>(message, null);
            }
        }
        else
        {
            if (versionsExhausted)
            {
                this.ShowMessage(this.Validator.GetErrorMessage(), BinaryState.Error);
            }
            this.Validator.IsActivated = false;
        }
    }

    /// <summary>
    /// Ensures the key license type is selected and moves to the next view.
    /// </summary>
    private async void OnApplyOfflineMode()
    {
        if (!this.Validator.IsSelected(LicenseTypes.KEY))
        {
            await this.RunLicenseCheckAsync(this.LoadKeyLicense);
            this.EventBus.SendMessage<ViewChangeMessage>(new ViewChangeMessage(), null);
        }
    }

    /// <summary>
    /// Called when the proxy command is executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    private void OnProxyCommandExecute(object parameter)
    {
        ActivationView view = this.Views.CreateWindow<ActivationView>();
        this.Validator.NotifyView(view);
    }

    /// <summary>
    /// Called when the contact command is executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    private void OnContactCommandExecute(object parameter)
    {
        Utilities.OpenUrl(Constants.ContactUsUrl);
    }

    /// <summary>
    /// Called when the offline activation command is executed.
    /// </summary>
    /// <param name="parameter">The command parameter.</param>
    private void OnOfflineActivationCommandExecute(object parameter)
    {
        Utilities.OpenUrl(Constants.OfflineActivationUrl);
    }

    /// <summary>
    /// Loads the key license type.
    /// </summary>
    private void LoadKeyLicense()
    {
        this.Validator.LoadLicense(LicenseTypes.KEY);
    }
}
