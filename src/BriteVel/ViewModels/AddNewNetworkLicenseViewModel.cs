/*
 * Checks a network license server address entered by the user and reports the outcome to the
 * dialog through the close callback. On success the server's name and URI stay in LicenseName and
 * LicenseUri for the caller to read once the dialog returns true. On failure HasError is raised,
 * IsBusy is cleared and the dialog stays open for another try.
 */
using System;
using System.Threading.Tasks;
using Valdetra.Common.Helpers;
using BriteVel.Core.Validators;

namespace BriteVel.ViewModels
{
    internal class AddNewNetworkLicenseViewModel : Notifier
    {
        private readonly Action<bool> closeAction;
        private readonly FloatingLicenseValidator licenseValidator;
        private bool isBusy, hasError;

        public AddNewNetworkLicenseViewModel(FloatingLicenseValidator licenseValidator, Action<bool> closeAction)
        {
            this.licenseValidator = licenseValidator;
            this.closeAction = closeAction;

            VerifyCommand = new RelayCommand(OnVerifyNewLicense, OnCanVerify);
            CloseCommand = new RelayCommand(OnCloseCommand);
        }

        public string IpAddress { get; set; }

        public string LicenseName { get; private set; }

        public bool IsBusy
        {
            get => isBusy;

            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool HasError
        {
            get => hasError;

            set
            {
                hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public int PortNumber { get; set; } = 8080;

        public Uri LicenseUri { get; private set; }

        public RelayCommand VerifyCommand { get; }

        public RelayCommand CloseCommand { get; }

        private bool OnCanVerify(object obj)
        {
            // Example: a null or empty IpAddress, or PortNumber 0, disables Verify; the address
            // text itself is not checked.
            return !string.IsNullOrEmpty(IpAddress) && PortNumber > 0;
        }

        private void OnCloseCommand(object obj)
        {
            // Cancelling hands false to the view, so the dialog result is false.
            closeAction?.Invoke(false);
        }

        private async void OnVerifyNewLicense(object obj)
        {
            await Task.Run(() => 
            {
                // The whole check runs on a worker thread, so IsBusy and HasError raise their
                // change notifications from there.
                IsBusy = true;

                if (licenseValidator.VerifyConnection(IpAddress, PortNumber, out var licenseName, out var licenseUri))
                {
                    LicenseName = licenseName;
                    LicenseUri = licenseUri;

                    closeAction?.Invoke(true);
                }
                else
                {
                    HasError = true;
                    IsBusy = false;
                }

            });
        }
    }
}
