/*
 * Creates a cloud activation view model and binds it as the data context; Model returns that same
 * instance, so the base control's Show and Hide act on it.
 */
namespace BriteVel.Views
{
    internal partial class CloudExpiredView
    {
        private readonly CloudActivationViewModel _cloudExpiredViewModel;

        #region ctor

        public CloudExpiredView()
        {
            InitializeComponent();

            _cloudExpiredViewModel = new CloudActivationViewModel();
            DataContext = _cloudExpiredViewModel;
        }

        #endregion ctor

        public override LicenseViewModelBase Model => _cloudExpiredViewModel;
    }
}
