/*
 * Control showing an active cloud license; its view model is created here, bound as the data
 * context and returned from Model for the base class to validate and load.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for CloudActiveLicenseView.xaml
    /// </summary>
    internal partial class CloudActiveLicenseView : ActivationViewBase
    {
        private readonly CloudActiveLicenseViewModel model;

        public CloudActiveLicenseView()
        {
            InitializeComponent();

            model = new CloudActiveLicenseViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
