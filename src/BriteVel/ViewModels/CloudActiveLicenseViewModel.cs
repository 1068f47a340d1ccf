/*
 * View model for the active-license screen. LoadParameters copies key, product, seat, support and
 * customer details from the license validator into display properties and decides whether the
 * seats and customer-info rows are visible. Its commands either delete all stored keys or
 * deactivate the license through RunAsync. When the work reports success, they publish an
 * ActivationViewRefreshEvent so the activation view can change. Validate only reports that the
 * license is active.
 */
namespace BriteVel.ViewModels
{
    using Valdetra.Common.Helpers;
    using Valdetra.Common.Properties;
    using BriteVel.Core;
    using System;
    using System.Windows;

    internal class CloudActiveLicenseViewModel : ActivationViewModelBase
    {
        /// <summary>
        /// Initialized to true, so this view reports a connected state without checking.
        /// </summary>
        public override bool IsConnected { get; protected set; } = true;

        public string ActivationKey { get; private set; }

        public string LicenseType { get; private set; }

        public string SupportPeriod { get; private set; }

        public int NumOfSeats { get; private set; }

        public int RemainingActivations { get; private set; }

        public string Product { get; private set; }

        public string ExpiryDate { get; private set; }

        public string ClientInfo { get; private set; }

        public Visibility NumOfSeatsVisibility { get; private set; }

        public Visibility ClientInfoVisibility { get; private set; }

        public RelayCommand DeactivateCommand { get; }

        public RelayCommand DeleteCommand { get; set; } // Used to delete the key file

        public CloudActiveLicenseViewModel()
        {
            this.DeactivateCommand = new RelayCommand(this.Deactivate);
            this.DeleteCommand = new RelayCommand(this.OnDeleteKey);
        }

        /// <summary>
        /// These auto-property setters raise no change notification themselves. Every assignment
        /// comes before the single OnUpdateProperties call, so any new property set here should
        /// also go before it.
        /// </summary>
        public override void LoadParameters()
        {
            this.ActivationKey = this.LicenseValidator.ActivationKey;
            // ExpiryDate holds whatever text GetLicenseSummary returns, not a parsed date.
            this.ExpiryDate = this.LicenseValidator.GetLicenseSummary();
            this.NumOfSeats = this.LicenseValidator.NumberOfLicenses;
            this.RemainingActivations = this.LicenseValidator.RemainingActivations;
            this.Product = this.LicenseValidator.DetermineProductNameFromFeatures();
            this.LicenseType = this.LicenseValidator.QlmLicenseType.ToString();
            this.ClientInfo = this.LicenseValidator.GetCustomerInfo();

            DateTime supportDate = this.LicenseValidator.GetMaintenanceDate();
            // A support date before today shows the no-support text; a date of today or later
            // shows the short date. DateTime.MinValue therefore counts as no support.
            this.SupportPeriod = (supportDate < DateTime.Today) ? Resources.NoSupportPeriod : supportDate.ToShortDateString();

            // The seats row is shown only for a positive count; zero or a negative count hides it.
            this.NumOfSeatsVisibility = this.NumOfSeats > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Customer info is shown only for the Cloud and Trial license types.
            this.ClientInfoVisibility = this.LicenseValidator.QlmLicenseType is LicenseTypes.Cloud ||
                                        this.LicenseValidator.QlmLicenseType is LicenseTypes.Trial ? Visibility.Visible : Visibility.Collapsed;

            this.OnUpdateProperties();
        }

        /// <summary>
        /// async void because it serves as a command handler; the refresh event is sent only when
        /// RunAsync returns true.
        /// </summary>
        private async void OnDeleteKey(object obj) // Delete key file
        {
            bool isRun = await this.RunAsync(() => this.LicenseValidator.DeleteAllKeys(true));

            if (isRun)
            {
                this.EventAggregator.SendMessage(new Events.ActivationViewRefreshEvent());
            }
        }

        public override void Validate()
        {
            this.OnMessage(Resources.YourLicenseIsActive, Events.MessageIcon.Success);
        }

        /// <summary>
        /// When the base class counts more than one active module, the user is told to close them
        /// and nothing is deactivated.
        /// </summary>
        private async void Deactivate(object obj)
        {
            if (this.FindActiveRoadEngModules() > 1) //RoadEng
            {
                MessageBox.Show(Resources.CloseAllRoadEng, Resources.ReturnLicense, MessageBoxButton.OK);
            }
            else
            {
                bool retVal = await this.RunAsync(() =>
                {
                    // The validator file is updated before Deactivate runs, both inside the
                    // RunAsync delegate.
                    this.LicenseValidator.UpdateValidatorFile(false);
                    this.LicenseValidator.Deactivate();
                });

                // Runs whether or not deactivation succeeded: Restore is called whenever the
                // current product version differs from the default.
                if (this.LicenseValidator.DefaultProductVersion != this.LicenseValidator.ProductVersion)
                {
                    this.LicenseValidator.Restore();
                }

                if (retVal)
                {
                    this.EventAggregator.SendMessage(new Events.ActivationViewRefreshEvent());
                }
            }
        }



    }
}
