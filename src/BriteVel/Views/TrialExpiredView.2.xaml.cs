/*
 * Creates the trial-expired view model and binds it as the data context; Model returns that same
 * instance, so the base control's Show and Hide reach it.
 */
namespace BriteVel.Views
{
    internal partial class TrialExpiredView
    {
        private readonly LicenseViewModelBase2 _trialExpiredViewModel;

        #region ctor

        public TrialExpiredView()
        {
            InitializeComponent();

            _trialExpiredViewModel = new LicenseViewModelBase2();
            DataContext = _trialExpiredViewModel;
        }

        #endregion ctor

        public override LicenseViewModelBase Model => _trialExpiredViewModel;
    }
}
