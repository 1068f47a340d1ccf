/*
 * Trial-period version of the expired-trial screen. It shows the days remaining against a fixed
 * 20-day evaluation. On close, it records the license type as Trial if it was anything else, then
 * runs the base close.
 */
namespace BriteVel.ViewModels
{
    using Valdetra.Common.Helpers;
    using BriteVel.Core;

    internal class TrialEvaluationViewModel : TrialExpiredViewModel
    {
        public override bool IsConnected { get; protected set; } = true;

        public int NumEvaluationDays { get; set; }

        public int EvaluationRemainingDays { get; set; }

        public TrialEvaluationViewModel()
        {
            this.EvaluationRemainingDays = this.LicenseValidator.EvaluationRemainingDays;
            this.NumEvaluationDays = 20;
            this.LicenseInfo = this.LicenseValidator.GetLicenseSummary();
            // Replaces the EnterKeyCommand set by the base constructor with a new command bound to
            // the same overridable handler.
            this.EnterKeyCommand = new RelayCommand(this.OnEnterKey);
        }
        protected override void OnClose(object obj)
        {
            // The type is stored only when it changes, so closing an already-Trial license writes
            // nothing.
            if (this.LicenseValidator.QlmLicenseType != LicenseTypes.Trial)
            {
                this.LicenseValidator.QlmLicenseType = LicenseTypes.Trial;
                this.LicenseValidator.StoreLicenseType();
            }

            base.OnClose(obj);
        }
    }
}
