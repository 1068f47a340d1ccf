/*
 * Runs the cloud activation screen, where a typed or pasted key is normalised into dash-separated
 * groups of five and activated online or, with a computer-bound key, offline. A failed attempt
 * retries by reinitialising the validator at other product versions, first raising an older
 * version to the default and then stepping up one at a time to Constants.MaxRoadEngVersion.
 * Retrying stops at success, an exception or the top version. Construction also verifies any
 * existing cloud licence in the background and refreshes the view. Success stores the licence type
 * and either refreshes or switches to trial activation.
 */
namespace BriteVel.ViewModels
{
    using Common;
    using Core;
    using Data;
    using Events;
    using Core.Methods;
    using Views;
    using Valdetra.Common.Helpers;
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Linq;

    internal class CloudActivationViewModel : ActivationViewModelBase
    {
        private bool isOnlineMode = true;
        private string activationKey;
        private string computerIdentifier;
        private string computerBoundKey;
        private bool isOfflineMode;
        private Visibility offlineModeVisibility = Visibility.Hidden;

        /// <summary>
        /// Every assignment goes through FormatActivationKey, so the stored key is already
        /// normalised. The setter must not receive null, because formatting begins by calling Split
        /// on the value.
        /// </summary>
        public string ActivationKey
        {
            get
            {
                return this.activationKey;
            }

            set
            {
                this.activationKey = FormatActivationKey(value);
                OnPropertyChanged(nameof(ActivationKey));
            }
        }

        public string ComputerIdentifier
        {
            get
            {
                return this.computerIdentifier;
            }

            set
            {
                this.computerIdentifier = value;
                OnPropertyChanged(nameof(ComputerIdentifier));
            }
        }

        public string ComputerBoundKey
        {
            get
            {
                return this.computerBoundKey;
            }

            set
            {
                this.computerBoundKey = value;
                OnPropertyChanged(nameof(ComputerBoundKey));
                // CanActivate in offline mode needs this key, so the Activate button is
                // re-evaluated on each change.
                this.ActivateCommand.OnCanExecuteChanged();
            }
        }

        public bool IsOnlineMode
        {
            get
            {
                return this.isOnlineMode;
            }
            set
            {
                this.isOnlineMode = value;
                OnPropertyChanged(nameof(IsOnlineMode));
            }
        }

        /// <summary>
        /// Activate chooses its path from IsOnlineMode while CanActivate checks IsOfflineMode, so
        /// whoever sets them must keep the two opposite, as LoadParameters does. This property
        /// raises no change of its own; only OfflineModeVisibility notifies.
        /// </summary>
        public bool IsOfflineMode
        {
            get
            {
                return this.isOfflineMode;
            }
            set
            {
                this.isOfflineMode = value;
                this.OfflineModeVisibility = this.isOfflineMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility OfflineModeVisibility
        {
            get
            {
                return this.offlineModeVisibility;
            }
            set
            {
                this.offlineModeVisibility = value;
                OnPropertyChanged(nameof(OfflineModeVisibility));
            }
        }

        public RelayCommand ActivateCommand { get; set; }
        public RelayCommand ProxyCommand { get; set; }
        public RelayCommand PasteCommand { get; set; }
        public RelayCommand ContactCommand { get; set; }
        public RelayCommand OfflineActivationCommand { get; set; }

        /// <summary>
        /// VerifyLicense is async void, so construction returns at its first await while
        /// verification continues in the background.
        /// </summary>
        public CloudActivationViewModel()
            : base()
        {
            this.IsOnlineMode = true;
            this.ActivateCommand = new RelayCommand(this.Activate, CanActivate);
            this.ProxyCommand = new RelayCommand(this.OnProxySettings);
            this.PasteCommand = new RelayCommand(this.OnPaste);
            this.ContactCommand = new RelayCommand(this.OnContact);
            this.OfflineActivationCommand = new RelayCommand(this.OnOfflineActivation);

            VerifyLicense();
        }

        /// <summary>
        /// Any failure, whether reading the clipboard or formatting its text, leaves the current
        /// key unchanged.
        /// </summary>
        private void OnPaste(object obj)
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
        /// Keeps only the first line. A key already containing a dash is returned as is, without
        /// upper-casing. Otherwise non-alphanumeric characters are dropped, and a dash follows
        /// every fifth kept character unless that character is the last input character. For
        /// example, abcde12345fghij becomes ABCDE-12345-FGHIJ, while "abcde " becomes ABCDE-
        /// because the trailing space, not the e, is last.
        /// </summary>
        private string FormatActivationKey(string strKey)
        {
            strKey = strKey.Split(new[] { '\n', '\r' }).FirstOrDefault();
            if (strKey?.Contains("-") == true)
            {
                return strKey;
            }
            StringBuilder strLocal = new StringBuilder();
            if (strKey != null)
            {
                int iLen = strKey.Length;
                int iChars = 0;
                for (int i = 0; i < iLen; i++)
                {
                    char c = strKey[i];
                    if (char.IsLetterOrDigit(c))
                    {
                        iChars++;
                        strLocal.Append(c);
                        if (i != iLen - 1)
                        {
                            if ((iChars % 5) == 0)
                            {
                                strLocal.Append("-");
                            }
                        }
                    }
                }
            }
            return strLocal.ToString().ToUpper();
        }

        /// <summary>
        /// Writes the backing field directly so the validator's key is shown without reformatting,
        /// then raises the change itself. It also resets to online mode, which collapses the
        /// offline panel.
        /// </summary>
        public override void LoadParameters()
        {
            this.activationKey = LicenseValidator.ActivationKey;
            this.OnPropertyChanged(nameof(ActivationKey));
            this.ComputerBoundKey = string.Empty;
            IsOnlineMode = true;
            IsOfflineMode = false;
            this.ComputerIdentifier = LicenseValidator.ComputerId;
        }

        private bool CanActivate(object obj)
        {
            if (IsOfflineMode)
            {
                return !string.IsNullOrEmpty(this.ActivationKey) && !string.IsNullOrEmpty(this.ComputerBoundKey);
            }
            else
            {
                return !string.IsNullOrEmpty(this.ActivationKey);
            }
        }

        /// <summary>
        /// Loops until success, an exception or the top version. For example, with current version
        /// 3, default 5 and maximum 7, attempts run at 3, 5, 6 and 7 before testedAllVersions is
        /// set.
        /// </summary>
        protected virtual async void Activate(object obj)
        {
            var iCurrentProductVersion = LicenseValidator.ProductVersion;
            bool bSuccess = false;
            bool testedAllVersions = false;
            bool bException = false;
            var iDefaultVersion = LicenseValidator.DefaultProductVersion;

            do
            {
                if (IsOnlineMode)
                {
                    bSuccess = await RunAsync(() =>
                    {
                        try
                        {
                            // We must initialize the string buffer for any new error messages.
                            LicenseValidator.GetErrorMessageBuffer();
                            LicenseValidator.ActivateKey(this.ActivationKey);
                            // A non-empty validator error is shown immediately, while the loop
                            // keeps trying other versions.
                            if (!string.IsNullOrEmpty(LicenseValidator.ErrorMessage))
                            {
                                LicenseValidator.AppendToErrorMessage(LicenseValidator.ErrorMessage);
                                this.OnMessage(LicenseValidator.GetErrorMessageBuffer(), MessageIcon.Error);
                            }
                        }
                        catch (Common.LicenseManagerException ex)
                        {
                            LicenseValidator.AppendToErrorMessage(ex.Message);
                            // Any exception ends the loop at once, so no further versions are
                            // tried.
                            bException = true;
                        }
                        catch (Exception ex)
                        {
                            LicenseValidator.AppendToErrorMessage(ex.Message);
                            bException = true;
                        }
                    });
                }
                else
                {
                    bSuccess = await RunAsync(() =>
                    {
                        try
                        {
                            LicenseValidator.ActivateOfflinePermanentLicense(this.ActivationKey, ComputerBoundKey);
                        }
                        catch (Common.LicenseManagerException ex)
                        {
                            LicenseValidator.AppendToErrorMessage(ex.Message);
                            bException = true;
                        }
                        catch (Exception ex)
                        {
                            LicenseValidator.AppendToErrorMessage(ex.Message);
                            bException = true;
                        }
                    });
                }
                LicenseValidator.Log($"attempted to activate ver({iCurrentProductVersion}), result={bSuccess}", LicenseSettings.LoggingLevel.eLogVerbose);
                if (!bSuccess)
                {
                    if (iCurrentProductVersion < iDefaultVersion)
                    {
                        iCurrentProductVersion = iDefaultVersion;
                        Thread.Sleep(100);
                        LicenseValidator.ReInit(iCurrentProductVersion);
                        LicenseValidator.Log($"changing to ver({iCurrentProductVersion})", LicenseSettings.LoggingLevel.eLogVerbose);
                    }
                    else if (iCurrentProductVersion >= iDefaultVersion && iCurrentProductVersion < Constants.MaxRoadEngVersion)
                    {
                        iCurrentProductVersion++;
                        Thread.Sleep(100);
                        LicenseValidator.ReInit(iCurrentProductVersion);
                        LicenseValidator.Log($"changing to ver({iCurrentProductVersion})", LicenseSettings.LoggingLevel.eLogVerbose);
                    }
                    else
                    {
                        testedAllVersions = true;
                    }

                }
            } while (!bSuccess && !testedAllVersions && !bException);
            if (bException)
            {
                this.OnMessage(LicenseValidator.GetErrorMessageBuffer(), MessageIcon.Error);
            }
            else if (bSuccess)
            {
                // Records the version that actually succeeded, which may differ from the starting
                // one.
                LicenseValidator.UpdateValidatorFile(iCurrentProductVersion);
                LicenseValidator.StoreLicenseType();
                // A cloud result refreshes this view; any other type switches to the trial
                // activation method.
                if (LicenseValidator.QlmLicenseType == LicenseTypes.Cloud)
                {
                    EventAggregator.SendMessage<ActivationViewRefreshEvent>();
                }
                else
                {
                    var arg = new ActivationViewRefreshEvent { ChangeToActivationType = typeof(TrialActivationMethod) };
                    EventAggregator.SendMessage(arg);
                }
            }
            else
            {
                // The error buffer is shown only after every version has failed. The validator is
                // restored and its file marked false in either case.
                if (testedAllVersions)
                {
                    this.OnMessage(LicenseValidator.GetErrorMessageBuffer(), MessageIcon.Error);
                }
                LicenseValidator.Restore();
                LicenseValidator.UpdateValidatorFile(false);
            }
        }

        private async void VerifyLicense()
        {
            // Background verification runs only when no cloud licence is already validated,
            // followed by a view refresh.
            if (LicenseValidator.IsLicenseValidated(LicenseTypes.Cloud) == false)
            {
                await RunAsync(() => { LicenseValidator.VerifyLicenseAtStartup(LicenseTypes.Cloud); });
                this.EventAggregator.SendMessage(new ActivationViewRefreshEvent());
            }
        }
        private void OnProxySettings(object obj)
        {
            var mainView = ViewManager.GetWindow<ActivationView>();
            LicenseValidator.DisplayProxySettingsView(mainView);
        }

        private void OnContact(object obj)
        {
            Process.Start(Constants.ContactUsUrl);
        }

        private void OnOfflineActivation(object obj)
        {
            Process.Start(Constants.OfflineActivationUrl);
        }

        protected override void OnMessage(string message, MessageIcon icon = MessageIcon.Error)
        {
            base.OnMessage(message, icon);
        }
    }
}
