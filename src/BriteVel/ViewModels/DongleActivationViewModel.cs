/*
 * View model for dongle activation. Its validation shows the dongle's support period and an
 * active-license message, or hides the message panel when no dongle is initialized. Closing stores
 * Dongle as the license type.
 */
using System;
using System.Diagnostics;
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using BriteVel.Core;
using BriteVel.Events;

namespace BriteVel.ViewModels
{
    internal class DongleActivationViewModel : ActivationViewModelBase
    {
        public RelayCommand DownloadCommand { get; set; }
        public string SupportPeriod { get; private set; }
        public string SupportPeriodText { get; private set; }

        public DongleActivationViewModel()
        {
            DownloadCommand = new RelayCommand(OnDownload);
        }

        private void OnDownload(object obj)
        {
            // Opens the protection driver installer download through the shell.
            Process.Start("http://downloads.example/anonyftp/V7_SECURITY/SentinelProtectionInstaller.exe ");
        }

        public override void Validate()
        {
            if (LicenseValidator.GetIsDongleInitialized())
            {
                SupportPeriodText = Resources.SupportPeriod;
                var maintDate = LicenseValidator.GetDongleMaintenanceDate();

                // A maintenance date before today shows the no-support text. Today or later shows
                // the date in the current culture's short format.
                if (maintDate < DateTime.Today)
                {
                    SupportPeriod = Resources.NoSupportPeriod;
                }
                else
                {
                    SupportPeriod = maintDate.ToShortDateString();
                }

                OnMessage(Resources.YourLicenseIsActive, MessageIcon.Success);
            }
            else
            {
                SupportPeriodText = string.Empty;
                EventAggregator.SendMessage(new ActivationViewDisplayMessageEvent { DisplayMessage = false });
            }
        }

        protected override void OnClose(object obj)
        {
            // The license type is written only when it differs, so an unchanged type is not stored
            // again.
            if (LicenseValidator.QlmLicenseType != LicenseTypes.Dongle)
            {
                LicenseValidator.QlmLicenseType = LicenseTypes.Dongle;
                LicenseValidator.StoreLicenseType();
            }
            base.OnClose(obj);
        }
    }
}
