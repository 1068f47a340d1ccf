/*
 * View model for a borrowed offline license, built on the trial expired view model and the shared
 * license validator. LoadParameters copies the remaining evaluation days, clamped at zero, and the
 * license summary, then notifies the bindings. Returning the license reconnects the floating
 * license and, on success, stores the network type and asks the activation view to switch to the
 * network method. Closing stores the offline type first.
 */
using System;
using Valdetra.Common.Helpers;
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.Methods;
using BriteVel.Core.Validators;
using BriteVel.Events;

namespace BriteVel.ViewModels
{
    internal class OfflineEvaluationViewModel : TrialExpiredViewModel
    {
        public int NumEvaluationDays { get; set; }

        public int EvaluationRemainingDays { get; set; }

        public int CheckOutLength { get; set; }

        public sealed override bool IsConnected { get; protected set; }

        public RelayCommand ReturnLicenseCommand { get; set; }

        public OfflineEvaluationViewModel()
        {
            IsConnected = true;
            CheckOutLength = LicenseValidator.BorrowNumOfDays;
            EnterKeyCommand = new RelayCommand(OnEnterKey);
            ReturnLicenseCommand = new RelayCommand(OnReturnLicense);
        }

        public override void LoadParameters()
        {
            EvaluationRemainingDays = LicenseValidator.EvaluationRemainingDays;

            // This can happen if the trial had expired before the system date.
            if(EvaluationRemainingDays < 0)
                EvaluationRemainingDays = 0;

            LicenseInfo = LicenseValidator.GetLicenseSummary();

            // These are plain properties, so bindings see the new values only through these
            // explicit notifications.
            OnPropertyChanged(nameof(EvaluationRemainingDays));
            OnPropertyChanged(nameof(LicenseInfo));
        }

        private async void OnReturnLicense(object obj)
        {            
            if(await RunAsync(LicenseReturn))
            {
                // The stored type changes only after a successful return; otherwise the license
                // remains offline.
                LicenseValidator.QlmLicenseType = LicenseTypes.Network;
                LicenseValidator.StoreLicenseType();

                EventAggregator.SendMessage(new ActivationViewRefreshEvent { ChangeToActivationType = typeof(NetworkActivationMethod) });
            }
        }

        protected override void OnClose(object obj)
        {
            if(LicenseValidator.QlmLicenseType != LicenseTypes.Offline)
            {
                LicenseValidator.QlmLicenseType = LicenseTypes.Offline;
                LicenseValidator.StoreLicenseType();
            }
            base.OnClose(obj);
        }

        private void LicenseReturn()
        {
            var licenseValidator = LicenseValidator.FloatingLicense;

            licenseValidator.Connect();

            // Reconnects and activates only if the server accepted the returned license.
            if(licenseValidator.ReturnLicense())
                licenseValidator.ConnectAndActivate();
        }
    }
}
