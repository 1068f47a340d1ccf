/*
 * View model for the expired-trial screen. It shows the license summary and offers commands to
 * enter a key, open the store link or exit the process.
 */
namespace BriteVel.ViewModels
{
    using Valdetra.Common.Helpers;
    using Events;
    using BriteVel.Core.Methods;
    using System.Diagnostics;

    internal class TrialExpiredViewModel : ActivationViewModelBase
    {
        /// <summary>
        /// Has no initializer, so it stays false unless a subclass or setter changes it; the
        /// evaluation subclass overrides it to true.
        /// </summary>
        public override bool IsConnected { get; protected set; }

        public string LicenseInfo { get; set; } // Used to populate TrialExpiredForm data

        public RelayCommand EnterKeyCommand { get; set; }

        public RelayCommand BuyCommand { get; set; }

        public RelayCommand ExitCommand { get; set; }

        public TrialExpiredViewModel()
        {
            this.EnterKeyCommand = new RelayCommand(this.OnEnterKey);
            this.ExitCommand = new RelayCommand(this.OnExit);
            this.BuyCommand = new RelayCommand(this.OnBuy);
        }

        public override void LoadParameters()
        {
            this.LicenseInfo = this.LicenseValidator.GetLicenseSummary();
            this.OnPropertyChanged(nameof(this.LicenseInfo));
        }

        private void OnBuy(object obj)
        {
            Process.Start(Constants.StoreUrl);
        }

        /// <summary>
        /// Ends the whole process at once with exit code 0, without going through OnClose.
        /// </summary>
        private void OnExit(object obj)
        {
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Virtual so subclasses can redirect it; by default it asks the activation view to switch
        /// to CloudActivationMethod.
        /// </summary>
        protected virtual void OnEnterKey(object obj)
        {
            this.EventAggregator.SendMessage(new ActivationViewRefreshEvent { ChangeToActivationType = typeof(CloudActivationMethod) });
        }
    }
}
